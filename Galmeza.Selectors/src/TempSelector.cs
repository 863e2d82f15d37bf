/*
 * Mutable scratch state for the selector being parsed. RootSelectors appends characters to its
 * builders according to SelectorMode and converts it with ToSelector when a space, a comma or the
 * end of input closes it.
 */
using System.Collections.Generic;
using System.Text;

namespace Galmeza.Selectors
{
    internal class TempSelector
    {
        public StringBuilder TagName;
        public StringBuilder ClassName;
        public StringBuilder ElementId;
        public List<TempAttributeSelector> Attributes;
        public TempAttributeSelector CurrentAttribute;

        public List<TempPseudoClass> PseudoClasses;
        public TempPseudoClass CurrentPseudoClass;

        /// <summary>
        /// The constructor does not set this, so it starts as AllDescendants until a combinator
        /// changes it.
        /// </summary>
        public ChildSelectorMode ChildSelectorMode;

        public TempSelectorMode SelectorMode;

        /// <summary>
        /// Attributes and pseudo-classes count by number, not by text, so a selector made only of
        /// ":first" is still stored.
        /// </summary>
        public int Length()
        {
            return TagName.Length +
                ClassName.Length +
                ElementId.Length +
                Attributes.Count +
                PseudoClasses.Count;
        }

        public void SetMode(TempSelectorMode selectorMode)
        {
            this.SelectorMode = selectorMode;
        }

        public TempSelector()
            : base()
        {
            this.SelectorMode = TempSelectorMode.TagName;

            this.TagName = new StringBuilder();
            this.ClassName = new StringBuilder();
            this.ElementId = new StringBuilder();
            this.Attributes = new List<TempAttributeSelector>();
            this.PseudoClasses = new List<TempPseudoClass>();
        }

        public Selector ToSelector()
        {
            Selector newSelector = new Selector();
            newSelector.TagName = this.TagName.ToString();
            newSelector.ClassName = this.ClassName.ToString();
            newSelector.ElementId = this.ElementId.ToString();

            foreach (var attribute in this.Attributes)
            {
                if (attribute.Length() > 0)
                {
                    newSelector.Attributes.Add(attribute.ToAttributeSelector());
                }
            }
            foreach (var pseudoClass in this.PseudoClasses)
            {
                // Every pseudo-class is converted, and PseudoClass throws NotImplementedException
                // for unknown names, so such a name fails while the selector string is parsed.
                newSelector.PseudoClasses.Add(pseudoClass.ToPseudoClass());
            }
            newSelector.ChildSelectorMode = this.ChildSelectorMode;

            return newSelector;
        }
    }
}
