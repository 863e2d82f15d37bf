/*
 * Holds one parsed attribute condition and tests it against a node through the ISelectable
 * provider. The condition is a name, an operator and a value. The operator picks a case in
 * MatchesNode. Every case except MatchAny reads the attribute with a null default, so a missing
 * attribute fails the test. TempAttributeSelector builds these objects, and Selector evaluates
 * each one in turn, requiring all of them to pass.
 */
using System;
using System.Linq;

namespace Galmeza.Selectors
{
    public class AttributeSelector
    {
        private string p_name;
        private string p_value;
        private AttributeSelectorOperator p_operator;

        public string Name
        {
            get { return p_name; }
        }
        public AttributeSelectorOperator Operator
        {
            get { return p_operator; }
        }
        public string Value
        {
            get { return p_value; }
        }

        public AttributeSelector(string name, AttributeSelectorOperator attributeOperator, string value)
        {
            this.p_name = name;
            this.p_value = value;
            this.p_operator = attributeOperator;
        }

        public bool MatchesNode<T>(T node, ISelectable<T> selectable)
        {
            switch (this.Operator)
            {
                case AttributeSelectorOperator.MatchAny:
                    // Only presence is checked, so [disabled] matches whatever value the attribute
                    // has, including an empty one.
                    return selectable.ContainsAttribute(node, this.Name);

                case AttributeSelectorOperator.MatchExact:
                    // The null default separates a missing attribute from one whose value is
                    // empty; an empty value can still equal an empty selector value.
                    string tempVal = selectable.GetAttributeValue(node, this.Name, null);
                    // Equals with no comparison argument is ordinal and case-sensitive, so "Foo"
                    // does not match "foo".
                    if (tempVal != null && tempVal.Equals(this.Value))
                    {
                        return true;
                    }
                    break;

                // The node's value is split into words, and the selector value must be one of
                // them.
                case AttributeSelectorOperator.MatchWords:
                    tempVal = selectable.GetAttributeValue(node, this.Name, null);
                    if (tempVal != null && MatchWords(tempVal))
                    {
                        return true;
                    }
                    break;

                case AttributeSelectorOperator.MatchLanguage:
                    tempVal = selectable.GetAttributeValue(node, this.Name, null);
                    // The value is the selector value, or starts with it and a '-', so "en-US"
                    // matches "en" but not "US".
                    if (tempVal != null && (tempVal == this.Value || tempVal.StartsWith(this.Value + "-", StringComparison.Ordinal)))
                    {
                        return true;
                    }
                    break;

                case AttributeSelectorOperator.MatchStartsWith:
                    tempVal = selectable.GetAttributeValue(node, this.Name, null);
                    // This StartsWith overload compares with the current culture, unlike the
                    // ordinal check in the language case. With an empty selector value, any
                    // attribute that is present matches.
                    if(tempVal != null && tempVal.StartsWith(this.Value))
                    {
                        return true;
                    }
                    break;

                case AttributeSelectorOperator.MatchEndsWith:
                    tempVal = selectable.GetAttributeValue(node, this.Name, null);
                    // For example, the value "report.pdf" matches the selector value ".pdf".
                    if (tempVal != null && tempVal.EndsWith(this.Value))
                    {
                        return true;
                    }
                    break;

                case AttributeSelectorOperator.MatchContains:
                    tempVal = selectable.GetAttributeValue(node, this.Name, null);
                    // String.Contains is an ordinal search, so "main-nav" contains "nav" but not
                    // "Nav".
                    if (tempVal != null && tempVal.Contains(this.Value))
                    {
                        return true;
                    }
                    break;
            }

            // Reached when a value test fails or when the operator matches none of the cases
            // above.
            return false;
        }

        private bool MatchWords(string value)
        {
            // The value is split on tabs, newlines, carriage returns and spaces, with empty
            // entries dropped, and each word is compared ordinally; "a  b" gives the words "a" and
            // "b".
            return value.GetWords().Contains(p_value, StringComparison.Ordinal);
        }
    }
}
