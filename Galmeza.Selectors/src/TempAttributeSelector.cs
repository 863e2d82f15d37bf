/*
 * Accumulates the text of one bracketed attribute condition during parsing and turns it into an
 * AttributeSelector. RootSelectors feeds it each character after '[' through Append until ']' sets
 * the Finished state. A small state machine moves from name to operator to value.
 * ToAttributeSelector then maps the collected operator text onto AttributeSelectorOperator.
 */
using System;
using System.Linq;
using System.Text;

namespace Galmeza.Selectors
{
    internal class TempAttributeSelector
    {
        public StringBuilder Name;
        public StringBuilder Operator;
        public StringBuilder Value;
        private TempAttributeSelectorMode p_mode;

        public TempAttributeSelector()
            : base()
        {
            this.Name = new StringBuilder();
            this.Operator = new StringBuilder();
            this.Value = new StringBuilder();
            this.p_mode = TempAttributeSelectorMode.Name;
        }

        /// <summary>
        /// Zero means nothing was collected, as for "[]"; TempSelector.ToSelector drops such
        /// attributes.
        /// </summary>
        public int Length()
        {
            return this.Name.Length + this.Operator.Length + this.Value.Length;
        }

        /// <summary>
        /// Determines whether this attribute Selector is finished appending
        /// </summary>
        public bool IsFinished()
        {
            return (this.p_mode == TempAttributeSelectorMode.Finished);
        }

        /// <summary>
        /// Appends the given character to the correct location
        /// </summary>
        public void Append(char curChar)
        {
            // Trace of "lang|=en]": l, a, n and g go to Name, then '|' switches to Operator. The
            // '=' completes "|=" and switches to Value, e and n go to Value, and ']' finishes.
            switch (curChar)
            {
                case '=':
                    switch (this.p_mode)
                    {
                        // An '=' directly after the name gives the plain "=" operator.
                        case TempAttributeSelectorMode.Name:
                        case TempAttributeSelectorMode.Operator:
                            this.Operator.Append(curChar);
                            this.p_mode = TempAttributeSelectorMode.Value;
                            break;
                        // In Value mode, '=' and the operator characters are ordinary value text,
                        // so "[a=b=c]" has the value "b=c".
                        case TempAttributeSelectorMode.Value:
                            this.Value.Append(curChar);
                            break;
                    }
                    break;
                case ']':
                    // ']' finishes from any state, so "[href]" ends with an empty operator.
                    this.p_mode = TempAttributeSelectorMode.Finished;
                    break;
                case '$':
                case '*':
                case '^':
                case '|':
                case '~':
                    switch (this.p_mode)
                    {
                        case TempAttributeSelectorMode.Name:
                            this.p_mode = TempAttributeSelectorMode.Operator;
                            this.Operator.Append(curChar);
                            break;
                        // Consecutive operator characters accumulate, so "^~=" collects "^~=",
                        // which matches no case in ToAttributeSelector and becomes MatchAny.
                        case TempAttributeSelectorMode.Operator:
                            this.Operator.Append(curChar);
                            break;
                        case TempAttributeSelectorMode.Value:
                            this.Value.Append(curChar);
                            break;
                    }
                    break;
                default:
                    // Ordinary characters met in Operator or Finished mode are dropped; for
                    // example, in "[a~x=b]" the x is lost and the operator is "~=".
                    switch (this.p_mode)
                    {
                        case TempAttributeSelectorMode.Name:
                            this.Name.Append(curChar);
                            break;
                        case TempAttributeSelectorMode.Value:
                            this.Value.Append(curChar);
                            break;
                    }
                    break;
            }
        }

        //Converts this TempAttributeSelector Object to an AttributeSelector Object
        public AttributeSelector ToAttributeSelector()
        {
            AttributeSelectorOperator attributeOperator;
            switch (this.Operator.ToString())
            {
                case "=":
                    attributeOperator = AttributeSelectorOperator.MatchExact;
                    break;
                case "~=":
                    attributeOperator = AttributeSelectorOperator.MatchWords;
                    break;
                case "|=":
                    attributeOperator = AttributeSelectorOperator.MatchLanguage;
                    break;
                case "^=":
                    attributeOperator = AttributeSelectorOperator.MatchStartsWith;
                    break;
                case "$=":
                    attributeOperator = AttributeSelectorOperator.MatchEndsWith;
                    break;
                case "*=":
                    attributeOperator = AttributeSelectorOperator.MatchContains;
                    break;
                // An empty or unrecognised operator gives MatchAny, which only checks that the
                // attribute exists.
                default:
                    attributeOperator = AttributeSelectorOperator.MatchAny;
                    break;
            }

            // Quote characters are not removed, so a quoted value keeps its quotes when compared.
            return new AttributeSelector(this.Name.ToString(), attributeOperator, this.Value.ToString());
        }

        private enum TempAttributeSelectorMode
        {
            Name,
            Operator,
            Value,
            Finished
        }
    }
}
