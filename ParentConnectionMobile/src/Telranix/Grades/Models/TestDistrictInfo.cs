/*
 * Test district description: its schools and a list of accepted accounts, which are checked in
 * memory. GradeInfoUrl mirrors the cached URL shape without JSON attributes.
 */
using System;
using System.Collections.Generic;

namespace Telranix.Grades.Models {
    public class TestDistrictInfo : GradeInfoBase {
        public List<TestCampusInfo> Schools { get; set; }
        public TestAccounts Accounts { get; set; }
        public bool ValidAccount(string username, string password) {
            // Returns false when no account list is set.
            return Accounts != null && Accounts.ValidAccount(username, password);
        }
    }
    public class TestCampusInfo {
        public string Name { get; set; }
        public string SchoolId { get; set; }
        public List<string> AltNames { get; set; }
    }
    public class TestAccounts : List<TestAccountInfo> {
        public bool ValidAccount(string username, string password) {
            if (this != null) {
                // Returns true as soon as any non-null entry accepts the pair; an empty list
                // returns false.
                foreach (TestAccountInfo acctInfo in this) {
                    if (acctInfo != null && acctInfo.ValidAccount(username, password)) {
                        return true;
                    }
                }
            }
            return false;
        }
    }
    public class TestAccountInfo {
        public string Username { get; set; }
        public string Password { get; set; }

        public bool ValidAccount(string username, string password) {
            // The username compares case-insensitively and the password exactly. With stored
            // "Demo" and "pw1", ("demo", "pw1") passes but ("demo", "PW1") fails. Empty inputs
            // always fail.
            return !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password)
                && string.Equals(username, Username, StringComparison.OrdinalIgnoreCase)
                && string.Equals(password, Password, StringComparison.Ordinal);
        }
    }
    public class GradeInfoUrl {
        public string Name { get; set; }
        public string Key { get; set; }
        public LoginTypes LoginType { get; set; }
        public string APIClassName { get; set; }
        public string Url { get; set; }
    }
}
