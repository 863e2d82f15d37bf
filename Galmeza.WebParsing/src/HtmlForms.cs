/*
 * Builds and holds the forms of a parsed page, one HtmlForm per form element, in the order the
 * selector returns them. For each form, Init first maps label text by target id, then walks its
 * input and select elements and turns them into HtmlInput entries. The input type decides how
 * values are stored: plain fields keep one Value, while check boxes, radio groups, submit buttons
 * and selects keep a Values list with a selected entry. AspNetForm and FindForm then pick a form
 * by the fields it contains.
 */
using System;
using System.Collections.Generic;

namespace Galmeza.WebParsing
{
    public class HtmlForms : List<HtmlForm>
    {
        public HtmlForms()
        {
            Clear();
        }

        /// <summary>
        /// Parses the raw html first, then follows the same path as the document constructor.
        /// </summary>
        public HtmlForms(string url, string html) :
            this(url, HtmlUtility.ParseHtml(html))
        { }

        public HtmlForms(string url, HtmlAgilityPack.HtmlDocument html)
        {
            Init(url, html);
        }

        public HtmlForm FirstForm()
        {
            if (Count > 0)
            {
                return this[0];
            }

            return null;
        }

        // Assume there's 1, but find the form with __VIEWSTATE to better match.
        public HtmlForm AspNetForm()
        {
            if (Count > 0)
            {
                // A single form is returned without checking for __VIEWSTATE; with several, the
                // first holding __VIEWSTATE wins, falling back to the first form.
                if (Count == 1) return this[0];

                foreach (var form in this)
                {
                    if (form.ContainsElement("__VIEWSTATE"))
                    {
                        return form;
                    }
                }

                return this[0];
            }

            return null;
        }

        private void Init(string url, HtmlAgilityPack.HtmlDocument html)
        {
            Clear();

            // A null document leaves the list empty.
            if (html != null)
            {
                foreach (var htmlFormNode in html.Find("form"))
                {
                    var htmlForm = new HtmlForm();
                    htmlForm.BaseUrl = url;
                    // The action is resolved against the page url; a missing action attribute
                    // passes an empty string.
                    htmlForm.Action = UrlUtilities.GetRelativeUrl(url, htmlFormNode.GetDecodedAttributeValue("action", ""));
                    htmlForm.Method = htmlFormNode.GetDecodedAttributeValue("method", "");
                    htmlForm.Name = htmlFormNode.GetDecodedAttributeValue("name", "");
                    htmlForm.Id = htmlFormNode.GetDecodedAttributeValue("id", "");

                    // The form is added before its inputs are parsed; inputs are appended to the
                    // same object afterwards.
                    Add(htmlForm);

                    string name, value, title;
                    HtmlInput input;
                    // Label text per target id, collected before the inputs so that any field can
                    // find its label wherever the label sits in the form.
                    System.Collections.Generic.Dictionary<string, string> labelsById = new System.Collections.Generic.Dictionary<string, string>();

                    // Set up label items, these are used for option titles usually.
                    foreach (var htmlLabel in htmlFormNode.Find("label[for]"))
                    {
                        string nodeId = htmlLabel.GetDecodedAttributeValue("for", "");
                        if (!string.IsNullOrEmpty(nodeId))
                        {
                            // Only the label's own text children count, so text nested in child
                            // elements such as spans is left out.
                            string nodeTitle = htmlLabel.InnerTextImmediate();
                            // The first non-empty label for an id wins; later labels for the same
                            // id are ignored.
                            if (!string.IsNullOrEmpty(nodeTitle) && !labelsById.ContainsKey(nodeId))
                            {
                                labelsById.Add(nodeId, nodeTitle);
                            }
                        }
                    }

                    // Only input and select elements are read; other controls get no entry.
                    foreach (var htmlInput in htmlFormNode.Find("input,select"))
                    {
                        name = htmlInput.GetDecodedAttributeValue("name", "");
                        var id = htmlInput.GetDecodedAttributeValue("id", "");

                        var label = "";
                        if (!string.IsNullOrEmpty(id) && labelsById.ContainsKey(id))
                        {
                            label = labelsById[id];
                        }

                        // The tag name is lowercased so the switch matches either case; the type
                        // attribute below is lowercased the same way.
                        switch (htmlInput.Name.ToLower())
                        {
                            case "input":
                                value = htmlInput.GetDecodedAttributeValue("value", "");

                                switch (htmlInput.GetDecodedAttributeValue("type", "").ToLower())
                                {
                                    case "hidden":
                                        input = new HtmlInput();
                                        input.Id = id;
                                        input.Label = label;
                                        input.Name = name;
                                        input.Value = value;
                                        input.Type = HtmlInputType.Hidden;
                                        htmlForm.InputElements.Add(input);
                                        break;
                                    // A check box becomes two entries: off with a null value, and
                                    // on with the field's value, defaulting to on when the value
                                    // attribute is empty. The entry matching the checked attribute
                                    // is selected, so Value reads null for an unchecked box and
                                    // the field value, for example yes, for a checked one.
                                    case "checkbox":
                                        input = new HtmlInput();
                                        var isChecked = htmlInput.Attributes.Contains("checked");
                                        if (string.IsNullOrEmpty(value))
                                        {
                                            value = "on";
                                        }
                                        input.Id = id;
                                        input.Label = label;
                                        input.Name = name;
                                        input.Type = HtmlInputType.CheckBox;
                                        input.Script = htmlInput.GetDecodedAttributeValue("onclick", "");
                                        input.Values.Add(new HtmlInputValue("off", null, !isChecked));
                                        input.Values.Add(new HtmlInputValue("on", value, isChecked));
                                        htmlForm.InputElements.Add(input);
                                        break;
                                    case "radio":
                                        var instanceIsChecked = htmlInput.Attributes.Contains("checked");
                                        // Radios with the same name share one group: a later radio
                                        // adds its value to the element already found, and the
                                        // match is by name alone, ignoring case and the earlier
                                        // element's type.
                                        var index = htmlForm.IndexForElementName(name);
                                        if (index > -1)
                                        {
                                            input = htmlForm.InputElements[index];
                                            input.Values.Add(new HtmlInputValue(label, value, instanceIsChecked, htmlInput.GetDecodedAttributeValue("onclick", "")));
                                        }
                                        else
                                        {
                                            // A new group gets no Id or Label; each radio's label,
                                            // checked state and onclick live on its own value
                                            // entry.
                                            input = new HtmlInput();
                                            input.Name = name;
                                            input.Type = HtmlInputType.RadioButtonGroup;
                                            input.Values.Add(new HtmlInputValue(label, value, instanceIsChecked, htmlInput.GetDecodedAttributeValue("onclick", "")));
                                            htmlForm.InputElements.Add(input);
                                        }

                                        break;
                                    case "submit":
                                        input = new HtmlInput();
                                        input.Name = name;
                                        // The single entry starts unselected, so Value is null
                                        // until ActivateSubmitButton or ActivateSubmitButtons
                                        // selects it by setting Value to the label, which equals
                                        // this value.
                                        input.Values.Add(new HtmlInputValue(value, value, false));
                                        input.Type = HtmlInputType.SubmitButton;
                                        input.Id = id;
                                        input.Label = value;
                                        input.Script = htmlInput.GetDecodedAttributeValue("onclick", "");
                                        htmlForm.InputElements.Add(input);
                                        break;

                                    case "button":
                                        input = new HtmlInput();
                                        input.Name = name;
                                        // A button has no Values entries, so Value stays null
                                        // whatever is assigned.
                                        input.Value = null;
                                        input.Type = HtmlInputType.Button;
                                        input.Id = id;
                                        input.Label = value;
                                        input.Script = htmlInput.GetDecodedAttributeValue("onclick", "");
                                        htmlForm.InputElements.Add(input);
                                        break;
                                    // Any other type, including text, password or a missing type,
                                    // becomes a TextBox holding the value attribute directly.
                                    default:
                                        input = new HtmlInput();
                                        input.Name = name;
                                        input.Value = value;
                                        input.Type = HtmlInputType.TextBox;
                                        input.Id = id;
                                        input.Label = label;
                                        htmlForm.InputElements.Add(input);
                                        break;
                                }

                                break;
                            case "select":
                                input = new HtmlInput();
                                input.Name = name;
                                input.Id = id;
                                input.Label = label;
                                // With this type UsesValues is true, so the select's Value reads
                                // and writes the selected option.
                                input.Type = HtmlInputType.CheckBox;
                                input.Script = htmlInput.GetDecodedAttributeValue("onchange", "");

                                var foundSelected = false;

                                foreach (var selectInput in htmlInput.Find("option"))
                                {
                                    title = selectInput.DecodedInnerText();

                                    // An option without a value attribute uses its decoded text as
                                    // the value.
                                    if (selectInput.Attributes.Contains("value"))
                                    {
                                        value = selectInput.GetDecodedAttributeValue("value", "");
                                    }
                                    else
                                    {
                                        value = title;
                                    }

                                    var isSelected = selectInput.Attributes.Contains("selected");
                                    if (isSelected) foundSelected = true;

                                    input.Values.Add(new HtmlInputValue(title, value, isSelected));
                                }

                                // When no option carries selected, the first option is selected;
                                // an empty select stays with no selection and a null Value. If
                                // several carry selected, Value reads the first of them.
                                if (input.Values.Count > 0 && !foundSelected)
                                {
                                    input.Values[0].Selected = true;
                                }

                                htmlForm.InputElements.Add(input);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first form containing every named field, matched ignoring case. A null array
        /// gives null, and so does an empty one, since allFieldsFound only turns true inside the
        /// loop.
        /// </summary>
        public HtmlForm FindForm(string[] requiredFields)
        {
            if (requiredFields != null)
            {
                foreach (var form in this)
                {
                    bool allFieldsFound = false;

                    foreach (var requiredField in requiredFields)
                    {
                        // assume all found until proven wrong
                        if (form.ContainsElement(requiredField))
                        {
                            allFieldsFound = true;
                        }
                        else
                        {
                            allFieldsFound = false;
                            break;
                        }
                    }

                    if (allFieldsFound)
                    {
                        return form;
                    }
                }
            }

            return null;
        }
    }
}
