using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Telranix.Grades;

namespace ParentConnectionMobile
{
    /// <summary>
    /// A centered error message, with a button that runs the retry when one is given.
    /// </summary>
    public class ErrorView : ContentView
    {
        internal const string DefaultMessage = "There was a problem connecting to the server.  Please try again later.";

        /// <summary>
        /// Only a SpecificErrorException's message is meant for the user; any other exception
        /// gets the default message.
        /// </summary>
        public static string GetErrorMessage(Exception ex, string defaultMessage)
        {
            if (ex is SpecificErrorException)
                return ex.Message;
            return defaultMessage;
        }

        public ErrorView(string message) : this(message, null, null)
        {
        }

        public ErrorView(Exception ex) : this(GetErrorMessage(ex, DefaultMessage), null, null)
        {
        }

        public ErrorView(string message, string buttonText, Func<Task> retry)
        {
            StackLayout layout = new StackLayout();
            layout.VerticalOptions = LayoutOptions.CenterAndExpand;
            layout.Padding = new Thickness(20);
            layout.Spacing = 20;

            Label label = new Label { Text = message, HorizontalTextAlignment = TextAlignment.Center };
            AppStyle.FontOfSize(NamedSize.Medium).SetFont(label);
            label.TextColor = Color.FromHex(AppStyle.DetailTextColor);
            layout.Children.Add(label);

            if (retry != null)
            {
                Button button = new Button { Text = buttonText };
                // Disabled while the retry runs, so repeated taps do not start it twice.
                button.Clicked += async (sender, e) =>
                {
                    button.IsEnabled = false;
                    await retry();
                    button.IsEnabled = true;
                };
                layout.Children.Add(button);
            }
            Content = layout;
        }
    }

    public class ErrorPage : ContentPage
    {
        public ErrorPage(string title, Exception ex)
        {
            Title = title;
            Content = new ErrorView(ex);
        }

        public ErrorPage(string title, Exception ex, string retryText, Func<Task> retry)
        {
            Title = title;
            Content = new ErrorView(ErrorView.GetErrorMessage(ex, ErrorView.DefaultMessage), retryText, retry);
        }
    }
}
