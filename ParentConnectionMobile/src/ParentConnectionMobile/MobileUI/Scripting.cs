using System;
using System.Threading.Tasks;
using Jint;
using Jint.Native;

namespace ParentConnectionMobile.MobileUI
{
	/// <summary>
	/// The scripts of a context's pages (onClick, onSubmit, lifecycle scripts), run in one Jint
	/// engine per context, with sender, e and context visible to them, and setTimeout,
	/// setInterval, clearTimeout and clearInterval (in milliseconds, on the main thread).
	/// </summary>
	public class Scripting
	{
		readonly Context p_context;
		readonly ScriptTimers p_timers = new ScriptTimers();
		Engine p_engine;

		public Scripting(Context context)
		{
			p_context = context;
		}

		Engine Engine
		{
			get
			{
				if (p_engine == null)
				{
					p_engine = new Engine();
					p_engine.SetValue("context", p_context);
					p_engine.SetValue("setTimeout", new Func<Func<JsValue, JsValue[], JsValue>, double, int>((callback, delay) => p_timers.AddTimer(callback, TimeSpan.FromMilliseconds(delay), true).TimerId));
					p_engine.SetValue("setInterval", new Func<Func<JsValue, JsValue[], JsValue>, double, int>((callback, delay) => p_timers.AddTimer(callback, TimeSpan.FromMilliseconds(delay), false).TimerId));
					p_engine.SetValue("clearTimeout", new Action<int>(id => p_timers.CancelTimer(id, true)));
					p_engine.SetValue("clearInterval", new Action<int>(id => p_timers.CancelTimer(id, false)));
				}
				return p_engine;
			}
		}

		public void ExecuteScript(string script, object sender, object e)
		{
			EvaluateScript(script, sender, e);
		}

		/// <summary>The script's completion value as a .NET object; null for an empty script.</summary>
		public object EvaluateScript(string script, object sender, object e)
		{
			if (string.IsNullOrWhiteSpace(script))
				return null;

			var engine = Engine;
			engine.SetValue("sender", sender);
			engine.SetValue("e", e);
			return engine.Execute(script).GetCompletionValue().ToObject();
		}

		/// <summary>
		/// Runs the element's onClick script; unless it gives false, navigates to its href. A failing
		/// script is swallowed, as a page's own scripts are, and the href is still followed.
		/// </summary>
		public async void ProcessElementClick(Context context, string href, string hrefTarget, string onClick, object sender)
		{
			object result = null;
			try
			{
				result = EvaluateScript(onClick, sender, null);
			}
			catch
			{
			}
			if (false.Equals(result))
				return;
			if (!string.IsNullOrEmpty(href))
				await Navigation.TapNavigateAsync(context, href, hrefTarget);
		}
	}
}
