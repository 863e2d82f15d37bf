using Xamarin.Forms;

namespace ParentConnectionMobile
{
    /// <summary>
    /// Shows "title: name"; where the device can send e-mail and there is an address, it is shown
    /// in the link color and a tap opens the e-mail composer addressed to email.
    /// </summary>
    public class EmailButton : ContentView
    {
        public EmailButton(Page host, string title, string name, string email, FontStyle font)
        {
            Label label = new Label { Text = title + ": " + name, HorizontalTextAlignment = TextAlignment.Center };
            font.SetFont(label);
            Messaging messaging = new Messaging();
            if (!string.IsNullOrWhiteSpace(email) && messaging.CanSendEmail())
            {
                label.TextColor = Color.FromHex(AppStyle.EmailLinkTextColor);
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) =>
                {
                    messaging.SendEmail(host, new string[] { email }, "", "", false);
                };
                label.GestureRecognizers.Add(tap);
            }
            else
                label.TextColor = Color.FromHex(AppStyle.TextColor);
            Content = label;
        }
    }
}
