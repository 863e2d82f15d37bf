/*
 * Holds one choice of a field: its display title, submitted value, selected flag, optional id and
 * the script run when it is chosen.
 */
namespace Galmeza.WebParsing
{
    public class HtmlInputValue
    {
        public string Title;
        public string Value;
        public string Id;
        public bool Selected;
        public string Script;

        /// <summary>
        /// Leaves Script null, so HtmlInputValues.GetScript returns null for such entries.
        /// </summary>
        public HtmlInputValue(string title, string value, bool selected)
        {
            Title = title;
            Value = value;
            Selected = selected;
        }

        public HtmlInputValue(string title, string value, bool selected, string script)
        {
            Title = title;
            Value = value;
            Selected = selected;
            Script = script;
        }

        public HtmlInputValue Clone()
        {
            return new HtmlInputValue(Title, Value, Selected, Script) { Id = Id };
        }
    }
}
