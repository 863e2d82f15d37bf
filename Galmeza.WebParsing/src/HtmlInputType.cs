namespace Galmeza.WebParsing
{
    /// <summary>
    /// Kinds of form field. TextBox comes first: a new field's Value is set before its Type, which
    /// must not yet be one of the option types then.
    /// </summary>
    public enum HtmlInputType
    {
        TextBox,
        Hidden,
        CheckBox,
        RadioButtonGroup,
        SubmitButton,
        Button
    }
}
