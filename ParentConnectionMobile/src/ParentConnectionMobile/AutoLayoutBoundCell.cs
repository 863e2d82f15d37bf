/*
 * A list cell that re-measures its own height each time its binding context changes, sizing the
 * bound View against the page width through TextSize.
 */
using Xamarin.Forms;

namespace ParentConnectionMobile
{
  public class AutoLayoutBoundCell : ViewCell
  {
    #region Private Fields

    private TextSize p_textSize;

    #endregion

    #region Public Fields

    public PageSize PageSize;
    public double Padding = 5.0;
    public double MinimumHeight = 40.0;
    public bool ForceFullWidth = true;

    #endregion

    #region Constructor

    public AutoLayoutBoundCell()
    {
      p_textSize = new TextSize();
    }

    #endregion

    #region Binding Context

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();
      // Both the View and PageSize must be set before binding; otherwise the height is left as it
      // was.
      if (View != null && PageSize != null)
      {
        p_textSize.SetCellHeight(this, View, PageSize.Width, Padding, MinimumHeight, ForceFullWidth);
      }
    }

    #endregion
  }
}
