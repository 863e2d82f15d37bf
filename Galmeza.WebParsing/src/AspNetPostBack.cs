/*
 * Produces a copy of a form ready to submit as an ASP.NET postback, either from a script string or
 * from the script attached to one element value of the form. GetForm clones the stored form, so
 * the original is never changed, sets the chosen element value, then lets AspNetPostBackScript
 * write __EVENTTARGET and __EVENTARGUMENT into the copy.
 */
namespace Galmeza.WebParsing
{
    public class AspNetPostBack
    {
        private HtmlForm p_htmlForm;
        private string p_elementName;
        private string p_elementValue;
        private AspNetPostBackScript p_script;

        public AspNetPostBack(HtmlForm form, string script)
        {
            Init(form, script, "", "");
        }

        public AspNetPostBack(HtmlForm form, string elementName, string elementValue)
        {
            Init(form, form.GetElementScript(elementName, elementValue), elementName, elementValue);
        }

        private void Init(HtmlForm form, string script, string elementName, string elementValue)
        {
            p_htmlForm = form;
            p_script = new AspNetPostBackScript(script);
            p_elementName = elementName;
            p_elementValue = elementValue;
        }

        public AspNetPostBackScript Script
        {
            get { return p_script; }
        }

        public HtmlForm GetForm()
        {
            HtmlForm form = p_htmlForm.Clone();

            if (!string.IsNullOrEmpty(p_elementName))
            {
                form.SetElementValue(p_elementName, p_elementValue);
            }

            // The result is ignored: if the script is not a postback or the hidden fields are
            // missing, the copy comes back with only the element value changed.
            p_script.DoPostBack(form);
            return form;
        }
    }
}
