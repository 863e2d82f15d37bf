using System;
using System.Collections.Generic;
using Galmeza.WebParsing;
using System.Threading.Tasks;

namespace Telranix.Grades
{
    public class SkywardAPI : GradeAPIBase
    {
        //  Overrides  -----------------------------------------------------------------------

        protected override string GetUserAgent()
        {
            return "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/49.0.2623.87 Safari/537.36";
        }

        /// <summary>
        /// Checks reachability only: the portal counts as enabled when its parent login page loads
        /// and has the login form. Non-parent login types or an empty URL return disabled without a
        /// message.
        /// </summary>
        public override async Task<LoginStatus> GetLoginStatusAsync(District district, DistrictUrl districtUrl)
        {
            List<string> messages = new List<string>();
            bool enabled = false;
            bool allowRetry = false;

            string productName = GetProductName(district, districtUrl);
            string rawErrorMessage = null;

            try
            {
                // Outside this branch enabled stays false and no message is added.
                if (districtUrl.LoginType == LoginTypes.Parent && !string.IsNullOrEmpty(districtUrl.Url))
                {
                    //  Get the login page
                    HtmlResponse htmlResponse = await GetHtmlAsync(districtUrl.Url);

                    Html page = htmlResponse;

                    // Empty credentials are passed because only the form's presence matters here.
                    HtmlForm form = GetLoginForm(page, districtUrl.LoginType, "", "", districtUrl.District.Id, "");

                    if (form != null)
                    {
                        enabled = true;
                        //  Success
                    }
                    else
                    {
                        // A missing form is reported without allowing a retry, because the page
                        // loaded but had no login form.
                        messages.Add(productName + " is currently unavailable.  Please try again later.");
                        rawErrorMessage = "Login form not found.";
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    rawErrorMessage = ex.Message;
                }
                messages.Add(productName + " is currently unavailable.  Please try again later.");
                allowRetry = true;
            }

            return new LoginStatus(enabled, messages, new List<School>(), productName, "Username", allowRetry, rawErrorMessage);
        }

        /// <summary>
        /// Requests the logout page, then drops local cookies so later requests don't reuse the
        /// session.
        /// </summary>
        public async override Task SignOutAsync(LoginCredentials credentials)
        {
            string logoutUrl = UrlUtilities.GetRelativeUrl(credentials.BaseUrl, "Logout.aspx");
            await GetHtmlAsync(logoutUrl);

            ClearCookies();
        }

        public override string GetProductName(District district, DistrictUrl districtUrl)
        {
            return "Skyward FamilyAccess";
        }

        protected override bool UseCache()
        {
            return false;
        }

        /// <summary>
        /// Finds the form by its login and password input names. For any login type other than
        /// Parent the id array stays null.
        /// </summary>
        private HtmlForm GetLoginForm(Html html, LoginTypes loginType, string username, string password, string districtId, string schoolId)
        {
            string[] loginFormId = null;
            string loginInputName = "";
            string passwordInputName = "";

            //  Parent Login
            if (loginType == LoginTypes.Parent)
            {
                loginInputName = "login";
                passwordInputName = "password";

                loginFormId = new string[] { loginInputName, passwordInputName };
            }

            HtmlForm htmlForm = html.Forms.FindForm(loginFormId);

            if (htmlForm != null)
            {
                htmlForm.ActivateSubmitButtons();
                htmlForm.SetElementValue(loginInputName, username);
                htmlForm.SetElementValue(passwordInputName, password);

                System.Console.WriteLine("Name = " + htmlForm.Name);
                System.Console.WriteLine("Action = " + htmlForm.Action);
                System.Console.WriteLine("Method = " + htmlForm.Method);

                foreach (HtmlInput input in htmlForm.InputElements)
                {
                    // The password value is masked so it never reaches the console log.
                    System.Console.WriteLine("   " + input.Name + " = " + (input.Name == passwordInputName ? "****" : input.Value));
                }

                return htmlForm;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Clears cookies first so the login page is fetched without an older session. An empty
        /// username returns null without any request.
        /// </summary>
        private async Task<HtmlForm> GetLoginFormAsync(LoginCredentials credentials)
        {
            ClearCookies();

            if (!string.IsNullOrEmpty(credentials.Username))
            {
                HtmlResponse htmlResponse = await GetHtmlAsync(credentials.BaseUrl);
                Html html = htmlResponse;

                if (html != null)
                {
                    return GetLoginForm(html, credentials.DistrictUrl.LoginType, credentials.Username, credentials.Password, credentials.District.Id, credentials.SchoolId);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
