/*
 * Shows a page as a popover through the platform IPopover service when one is registered and
 * reports support. Otherwise it pushes the page modally on the host page's navigation.
 */
using Xamarin.Forms;

namespace ParentConnectionMobile
{
  public class Popover
  {
    #region Private Members

    private IPopover p_interface;

    #endregion

    #region Constructor

    public Popover()
    {
      p_interface = DependencyService.Get<IPopover>();
    }

    #endregion

    #region Public Methods

    public void DisplayPopover(Page hostPage, View hostView, Page popoverPage, Size contentSize, System.Action dismissed)
    {
      if (this.Supported())
      {
        p_interface.DisplayPopover(hostPage, hostView, popoverPage, contentSize, dismissed);
      }
      else
      {
        // The dismissed callback is passed only on the popover path; here the page is simply
        // pushed modally.
        hostPage.Navigation.PushModalAsync(popoverPage);
      }
    }

    public void DisplayPopover(Page hostPage, View hostView, Page popoverPage, Rectangle position, Size contentSize, PopoverArrowDirection direction, bool animated, System.Action dismissed)
    {
      if (this.Supported())
      {
        p_interface.DisplayPopover(hostPage, hostView, popoverPage, position, contentSize, direction, animated, dismissed);
      }
      else
      {
        hostPage.Navigation.PushModalAsync(popoverPage);
      }
    }

    public bool Supported()
    {
      // False when no IPopover implementation is registered.
      return p_interface != null && p_interface.Supported();
    }

    public void Dismiss(bool animated)
    {
      // Does nothing without popover support, so it does not remove a page that the modal fallback
      // pushed.
      if (this.Supported())
      {
        p_interface.Dismiss(animated);
      }
    }

    #endregion
  }
}
