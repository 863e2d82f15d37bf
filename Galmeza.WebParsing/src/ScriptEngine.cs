using System;

namespace Galmeza.WebParsing
{
    /// <summary>
    /// Runs an inline page script in Jint against a stand-in __doPostBack that records its
    /// arguments, so the postback target and argument can be read without a browser.
    /// </summary>
    public class ScriptEngine
    {
        private const string Prelude =
            "var __postBack = { doPostBack: false };" +
            "function __doPostBack(eventTarget, eventArgument) {" +
            " __postBack = { eventTarget: eventTarget, eventArgument: eventArgument, doPostBack: true }; }" +
            "function setTimeout(f) { if (typeof f === 'function') { f(); } else { eval(String(f)); } }";

        /// <summary>
        /// Trims the script and drops a leading "javascript:"; null gives null.
        /// </summary>
        public static string NormalizeScript(string script)
        {
            if (script == null)
            {
                return null;
            }

            script = script.Trim();
            if (script.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                script = script.Substring("javascript:".Length).Trim();
            }

            return script;
        }

        /// <summary>
        /// Runs the script as an inline handler body and returns what __doPostBack recorded, as a
        /// dictionary with eventTarget, eventArgument and doPostBack.
        /// </summary>
        public object Evaluate(string script)
        {
            var engine = new Jint.Engine();
            engine.Execute(Prelude);
            engine.Execute("(function () {\n" + NormalizeScript(script) + "\n})();");
            return engine.GetValue("__postBack").ToObject();
        }
    }
}
