using System;
namespace Telranix.Grades {
    /// <summary>
    /// Represents an exception thrown when a specific error, not covered by the library, is triggered.
    /// </summary>
    public class SpecificErrorException : Exception {
        /// <summary>
        /// Initializes a new instance of the <see cref="Telranix.Grades.SpecificErrorException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        public SpecificErrorException(string message) : base(message) {
        }
    }
}
