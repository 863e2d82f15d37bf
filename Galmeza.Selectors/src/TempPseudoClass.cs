using System.Linq;
using System.Text;

namespace Galmeza.Selectors
{
    /// <summary>
    /// Gathers the name and the parenthesised argument of a pseudo-class, and keeps nested
    /// parentheses within the value.
    /// </summary>
    internal class TempPseudoClass
    {
        public StringBuilder Name;
        public StringBuilder Value;

        private TempPseudoClassMode Mode;

        private int openParenthesisCount;
        private int closedParenthesisCount;

        public TempPseudoClass()
            : base()
        {
            this.Name = new StringBuilder();
            this.Value = new StringBuilder();
            this.Mode = TempPseudoClassMode.Name;
        }

        public int Length()
        {
            return this.Name.Length + this.Value.Length;
        }

        /// <summary>
        /// Returns whether or not we're waiting on a closing parenthesis
        /// </summary>
        public bool InParenthesis()
        {
            if (this.openParenthesisCount != this.closedParenthesisCount)
            {
                return true;
            }
            return false;
        }

        public void Append(char c)
        {
            switch (c)
            {
                case '(':
                    openParenthesisCount++;

                    if (this.Mode == TempPseudoClassMode.Name)
                    {
                        //If parenthesis appear after the name, switch to value mode
                        this.Mode = TempPseudoClassMode.Value;
                    }

                    // The outer '(' is not stored; inner ones are, so "not(:nth-child(2))" gives
                    // the value ":nth-child(2)".
                    if(openParenthesisCount > 1)
                    {
                        Value.Append(c);
                    }

                    break;

                case ')':
                    closedParenthesisCount++;

                    // The final ')' that balances the count is left out of the value.
                    if (this.openParenthesisCount == this.closedParenthesisCount)
                    {
                        //Close the mode if they're equal
                        if (this.Mode == TempPseudoClassMode.Value)
                        {
                            this.Mode = TempPseudoClassMode.Finished;
                        }
                    }
                    else
                    {
                        //Append it since we're still expecting more characters before
                        //this element will be finished.
                        Value.Append(c);
                    }
                    break;

                default:
                    switch (this.Mode)
                    {
                        case TempPseudoClassMode.Name:
                            //Append to the name
                            this.Name.Append(c);
                            break;
                        case TempPseudoClassMode.Value:
                            //Append to the value
                            this.Value.Append(c);
                            break;
                    }
                    break;
            }
        }

        //Converts this TempPseudoClass object to an equivalent PseudoClass object
        public PseudoClass ToPseudoClass()
        {
            return new PseudoClass(this.Name.ToString(), this.Value.ToString());
        }

        private enum TempPseudoClassMode
        {
            Name,
            Value,
            Finished
        }
    }
}
