/*
 * Stores the choices of a field and tracks selection by value rather than by position.
 */
using System.Collections.Generic;

namespace Galmeza.WebParsing
{
    public class HtmlInputValues : List<HtmlInputValue>
    {
        public string SelectedValue
        {
            get
            {
                // The first selected entry wins; none selected gives null.
                foreach (HtmlInputValue htmlInputValue in this)
                {
                    if (htmlInputValue.Selected)
                    {
                        return htmlInputValue.Value;
                    }
                }

                return null;
            }
            set
            {
                // Every entry whose value equals the assigned one is selected and all others are
                // cleared, so assigning a value not in the list clears the whole selection.
                foreach (HtmlInputValue htmlInputValue in this)
                {
                    if (htmlInputValue.Value == value)
                    {
                        htmlInputValue.Selected = true;
                    }
                    else
                    {
                        htmlInputValue.Selected = false;
                    }
                }
            }
        }

        public string GetScript(string elementValue)
        {
            var index = IndexForValue(elementValue);
            if (index > -1)
            {
                return this[index].Script;
            }

            // An empty string when no entry has the value; a found entry may still return a null
            // Script.
            return "";
        }

        public int IndexForValue(string value)
        {
            for (var i = 0; i < this.Count; i++)
            {
                // Plain string equality, so matching is case-sensitive and a null value finds an
                // entry whose Value is null, such as a check box's off entry.
                if (this[i].Value == value) return i;
            }
            return -1;
        }

        public void ClearSelection()
        {
            foreach (var item in this)
            {
                item.Selected = false;
            }
        }
    }
}
