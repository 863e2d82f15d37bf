/*
 * Models one HTML form as a mutable list of HtmlInput entries plus its action, method, base URL,
 * name and id, and lets callers look up, fill and activate fields before submitting. Lookups go
 * through IndexForElementName, a case-insensitive scan that returns the first matching name.
 * ElementDoPostback and SetElementValue change this form in place. Clone gives a deep copy, so a
 * caller such as AspNetPostBack can fill a copy without touching the parsed original.
 */
using System;
using System.Collections.Generic;

namespace Galmeza.WebParsing
{
    public class HtmlForm
    {
        public string Action;
        public string Method;
        public string BaseUrl;
        public string Name;
        public string Id;

        private List<HtmlInput> p_inputElements;
        public List<HtmlInput> InputElements { get { return p_inputElements; } }
        
        
        public HtmlForm()
        {
            p_inputElements = new List<HtmlInput>();
        }

        /// <summary>
        /// Deep copy: each HtmlInput and its HtmlInputValue entries are cloned, so changing the
        /// copy's fields never alters this form.
        /// </summary>
        public HtmlForm Clone()
        {
            var result = new HtmlForm();

            result.Action = Action;
            result.Method = Method;
            result.Name = Name;
            result.Id = Id;
            result.BaseUrl = BaseUrl;
            
            foreach(var htmlInput in p_inputElements)
            {
                result.InputElements.Add(htmlInput.Clone());
            }

            return result;
        }

        public void ActivateSubmitButtons()
        {
            foreach(var htmlInput in p_inputElements)
            {
                if (htmlInput.Type == HtmlInputType.SubmitButton)
                {
                    // For a submit button, Value goes through its Values list, so assigning the
                    // label selects the single entry whose value equals it; for a button parsed
                    // with value Save, Value changes from null to Save.
                    htmlInput.Value = htmlInput.Label;
                }
            }
        }

        public void ActivateSubmitButton(string name)
        {
            foreach (var htmlInput in p_inputElements)
            {
                if (htmlInput.Type == HtmlInputType.SubmitButton && String.Equals(htmlInput.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    htmlInput.Value = htmlInput.Label;
                }
            }
        }

        public HtmlInput GetElement(string name)
        {
            // Null or empty names return null without scanning; otherwise the first element with
            // the name, ignoring case, is returned.
            if (!string.IsNullOrEmpty(name))
            {
                var index = IndexForElementName(name);
                if(index > -1)
                {
                    return p_inputElements[index];
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        public HtmlInput this[string name]
        {
            get
            {
                return GetElement(name);
            }
        }

        public string GetElementValue(string name)
        {
            return GetElementValue(name, null);
        }

        public string GetElementValue(string name, string defaultValue)
        {
            HtmlInput input = GetElement(name);
            
            if (input != null)
            {
                return input.Value;
            }
            
            return defaultValue;
        }

        public string GetElementScript(string elementName, string elementValue)
        {
            var element = GetElement(elementName);

            if (element != null)
            {
                return element.GetScript(elementValue);
            }
            
            // An empty string, not null, when the element is missing.
            return "";
        }
        
        public bool SetElementValue(string name, string value)
        {
            HtmlInput input = GetElement(name);
            if (input != null)
            {
                input.Value = value;
                return true;
            }

            return false;
        }

        public bool ElementDoPostback(string name)
        {
            return ElementDoPostback(name, null);
        }

        /// <summary>
        /// Runs the element's onclick or option script as a postback against this form itself, not
        /// a copy. Only when both hidden postback fields are written does it mark the element: a
        /// submit button is activated, and any other element takes value if one is given; every
        /// other path returns false.
        /// </summary>
        public bool ElementDoPostback(string name, string value)
        {
            var input = GetElement(name);
            if (input != null)
            {
                var script = input.GetScript(value);
                if (!string.IsNullOrEmpty(script))
                {
                    AspNetPostBackScript postback = new AspNetPostBackScript(script);
                    if (postback.DoPostBack(this))
                    {
                        if (input.Type == HtmlInputType.SubmitButton)
                            input.Value = input.Label;
                        else if (value != null)
                            input.Value = value;
                        return true;
                    }

                    return false;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Resets the element to its first listed value; an element without Values, such as a text
        /// box, gets null. True means only that the element exists.
        /// </summary>
        public bool SetElementValue(string name)
        {
            HtmlInput input = GetElement(name);
            if (input != null)
            {
                if (input.Values.Count > 0)
                {
                    input.Value = input.Values[0].Value;
                }
                else
                {
                    input.Value = null;
                }
                return true;
            }

            return false;
        }

        public int IndexForElementName(string name)
        {
            for (var i = 0; i < InputElements.Count; i++)
            {
                // Every element name must be non-null here; names produced by parsing default to
                // empty strings.
                if (InputElements[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        public bool ContainsElement(string name)
        {
            return (IndexForElementName(name) > -1);
        }
    }
}
