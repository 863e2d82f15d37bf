using System;
namespace Telranix.Grades {
    /// <summary>
    /// Represents an exception thrown when the login attempt fails.
    /// </summary>
    public class LoginFailedException : Exception {
        /// <summary>
        /// Initializes a new instance of the <see cref="Telranix.Grades.LoginFailedException"/> class.
        /// </summary>
        public LoginFailedException() {
        }
    }
}
