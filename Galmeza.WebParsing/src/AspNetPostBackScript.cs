/*
 * Decides whether a script string is an ASP.NET __doPostBack call and extracts its event target
 * and argument. The constructor only does a cheap substring check. The first read of IsDoPostBack,
 * EventTarget or EventArgument, or a call to DoPostBack, runs Eval, which executes the script in a
 * ScriptEngine and keeps the result. DoPostBack then copies the two values into a form's
 * __EVENTTARGET and __EVENTARGUMENT fields.
 */
using System;
using System.Collections.Generic;

namespace Galmeza.WebParsing
{
    public class AspNetPostBackScript
    {
        private string p_script;
        /// <summary>
        /// Set after Eval runs once; later reads reuse the stored results.
        /// </summary>
        private bool p_scriptInitialized;
        /// <summary>
        /// Holds the substring check result until Eval runs, then whether evaluation confirmed a
        /// postback.
        /// </summary>
        private bool p_isDoPostBack;
        private string p_eventTarget;
        private string p_eventArgument;

        public bool IsDoPostBack
        {
            get
            {
                Eval();
                return p_isDoPostBack;
            }
        }

        public string EventTarget
        {
            get
            {
                Eval();
                return p_eventTarget;
            }
        }

        public string EventArgument
        {
            get
            {
                Eval();
                return p_eventArgument;
            }
        }

        public bool DoPostBack(HtmlForm form)
        {
            Eval();

            if (p_isDoPostBack)
            {
                // Both hidden fields must exist on the form; if __EVENTTARGET is written but
                // __EVENTARGUMENT is missing, the first write stays and false is returned.
                if (form.SetElementValue("__EVENTTARGET", p_eventTarget))
                {
                    if (form.SetElementValue("__EVENTARGUMENT", p_eventArgument))
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }

            return false;
        }

        public AspNetPostBackScript(string script)
        {
            p_script = ScriptEngine.NormalizeScript(script);
            p_scriptInitialized = false;

            if (!string.IsNullOrEmpty(p_script) && p_script.Contains("__doPostBack("))
            {
                p_isDoPostBack = true;
            }
            else
            {
                p_isDoPostBack = false;
            }
        }

        /// <summary>
        /// Only the normalized substring test, without evaluation, so it can be true for a script
        /// whose IsDoPostBack later turns false.
        /// </summary>
        public static bool IsAspNetPostBackScript(string script)
        {
            script = ScriptEngine.NormalizeScript(script);
            return (!string.IsNullOrEmpty(script) && script.Contains("__doPostBack("));
        }

        private void Eval()
        {
            if (!p_scriptInitialized)
            {
                if (p_isDoPostBack)
                {
                    // Default to false
                    p_isDoPostBack = false;

                    // Any exception from evaluation or from the string casts below is swallowed,
                    // leaving IsDoPostBack false.
                    try
                    {
                        // Attempt to evaluate the script
                        var engine = new ScriptEngine();
                        var result = engine.Evaluate(p_script);

                        // If we get a dictionary back with the appropriate keys, we've computed this correctly.
                        if (result != null && result is IDictionary<string, object>)
                        {
                            var dictionary = (IDictionary<string, object>)result;

                            // All three keys must be present and doPostBack must convert to true;
                            // any other result leaves the script treated as not a postback.
                            if (dictionary.Keys.Contains("eventTarget") && dictionary.Keys.Contains("eventArgument") && dictionary.Keys.Contains("doPostBack") && Convert.ToBoolean(dictionary["doPostBack"]))
                            {
                                p_eventTarget = (string)dictionary["eventTarget"];
                                p_eventArgument = (string)dictionary["eventArgument"];
                                p_isDoPostBack = true;
                            }
                        }

                    }
                    catch { }
                }

                p_scriptInitialized = true;
            }
        }
    }
}
