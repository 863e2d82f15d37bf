/*
 * Represents one form field, with Type deciding where its value lives. For Button, CheckBox,
 * SubmitButton and RadioButtonGroup, the Value property reads and writes the selected entry of
 * Values; for every other type it uses a private string. Because of this, changing Type after a
 * value is set switches which store Value reads.
 */
namespace Galmeza.WebParsing
{
    public class HtmlInput
    {
        public string Name;
        private string p_value;
        public string Id;
        public string Label;
        public string Script;
        public HtmlInputType Type;

        private HtmlInputValues p_values;
        public string Value
        {
            get
            {
                if (UsesValues)
                {
                    return Values.SelectedValue;
                }
                else
                {
                    return p_value;
                }
            }
            set
            {
                if (UsesValues)
                {
                    Values.SelectedValue = value;
                }
                else
                {
                    p_value = value;
                }
            }
        }
        public bool UsesValues
        {
            get
            {
                switch (Type)
                {
                    case HtmlInputType.Button:
                    case HtmlInputType.CheckBox:
                    case HtmlInputType.SubmitButton:
                    case HtmlInputType.RadioButtonGroup:
                        return true;
                    default:
                        return false;
                }
            }
        }
        public HtmlInputValues Values { get { return p_values; } }

        public HtmlInput()
        {
            p_values = new HtmlInputValues();
        }

        /// <summary>
        /// An element-level script, such as a check box or button onclick, takes precedence;
        /// otherwise the script of the value entry equal to elementValue is used, which is how
        /// radio options carry their own onclick.
        /// </summary>
        public string GetScript(string elementValue)
        {
            if (!string.IsNullOrWhiteSpace(Script))
            {
                return Script;
            }

            return Values.GetScript(elementValue);
        }

        public HtmlInput Clone()
        {
            var result = new HtmlInput();

            result.Name = Name;
            result.Value = Value;
            result.Id = Id;
            result.Label = Label;
            result.Type = Type;
            result.Script = Script;

            // Selection is carried over by the cloned entries' Selected flags.
            foreach(var htmlInputValue in p_values)
            {
                result.Values.Add(htmlInputValue.Clone());
            }

            return result;
        }
    }
}
