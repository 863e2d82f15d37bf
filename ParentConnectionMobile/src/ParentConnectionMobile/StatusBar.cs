/*
 * Sets the status bar's background color and its light or dark style through the platform
 * IStatusBar service. It does nothing when no service is registered and ignores any exception the
 * service throws.
 */
using Xamarin.Forms;

namespace ParentConnectionMobile
{
  public class StatusBar
  {
    #region Private Members

    private IStatusBar p_interface;

    #endregion

    #region Constructor

    public StatusBar()
    {
      p_interface = DependencyService.Get<IStatusBar>();
    }

    #endregion

    #region Color & Style

    public void SetBackgroundColor(Color backgroundColor)
    {
      try
      {
        // Color.Default is ignored, so the current background stays.
        if (p_interface != null && backgroundColor != Color.Default)
        {
          p_interface.SetBackgroundColor(backgroundColor);
        }
      }
      catch
      {
      }
    }

    public void SetStatusBarStyle(StatusBarStyle statusBarStyle)
    {
      try
      {
        if (p_interface != null)
        {
          p_interface.SetStatusBarStyle(statusBarStyle);
        }
      }
      catch
      {
      }
    }

    public void SetStatusBarStyleLight()
    {
      SetStatusBarStyle(StatusBarStyle.Light);
    }

    public void SetStatusBarStyleDark()
    {
      SetStatusBarStyle(StatusBarStyle.Dark);
    }

    public void SetTextColor(Color textColor)
    {
      // The style is chosen from the text color's brightness through GetColorStyle.
      SetStatusBarStyle(GetColorStyle(textColor));
    }

    /// <summary>
    /// Luminosity above 0.5 picks Light: white at 1.0 gives Light, black at 0 gives Dark, and
    /// exactly 0.5 gives Dark.
    /// </summary>
    public static StatusBarStyle GetColorStyle(Color color)
    {
      if (color.Luminosity > 0.5)
      {
        return StatusBarStyle.Light;
      }
      return StatusBarStyle.Dark;
    }

    #endregion
  }
}
