/*
 * Fills a parsed login form with credentials. The caller sets the public field names for the
 * site's inputs after construction. SetCredentials then writes each value and activates the submit
 * button, in that order. Any field name left null or empty is skipped, so a site with no school
 * input simply omits that value.
 */
using Galmeza.WebParsing;

namespace Telranix.Grades {
    public class GradeLoginForm {
        public Html Page;
        public HtmlForm Form;
        public DistrictUrl DistrictUrl;
        public string UsernameField;
        public string PasswordField;
        public string DistrictField;
        public string SchoolField;
        public string SubmitButtonField;

        public GradeLoginForm(Html page, HtmlForm form, DistrictUrl districtUrl) {
            Page = page;
            Form = form;
            DistrictUrl = districtUrl;
        }

        public void SetCredentials(LoginCredentials credentials) {
            // credentials.District must be set, since its Id is read here.
            SetCredentials(credentials.Username, credentials.Password, credentials.District.Id, credentials.SchoolId);
        }
        public void SetCredentials(string username, string password, string districtId, string schoolId) {
            SetElementValue(UsernameField, username);
            SetElementValue(PasswordField, password);
            SetElementValue(DistrictField, districtId);
            SetElementValue(SchoolField, schoolId);
            ActivateSubmitButton(SubmitButtonField);
        }
        private void SetElementValue(string name, string value) {
            // A null Form makes every write a no-op.
            if (Form != null && !string.IsNullOrEmpty(name)) {
                Form.SetElementValue(name, value);
            }
        }
        private void ActivateSubmitButton(string name) {
            if (Form != null && !string.IsNullOrEmpty(name)) {
                Form.ActivateSubmitButton(name);
            }
        }
    }
}
