namespace Xamarin.Forms
{
	/// <summary>
	/// A control whose value a Form sends under Name. SetFormValue returns false for a value the
	/// control cannot take; Reset restores the control's DefaultValue.
	/// </summary>
	public interface IFormElement
	{
		string Name { get; set; }
		bool SetFormValue(string value);
		string GetFormValue();
		void Reset();
	}
}
