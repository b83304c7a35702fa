/*
 * Carries a script's returned object and any exception, and a non-null Error is what marks a
 * failure.
 */
using System;

namespace VelbeRa.Mobile.Scripting
{
    public class ScriptResult
    {
        public object Result { get; set; }

        public bool HasError => Error != null;

        public Exception Error { get; set; }
    }

    public class ValidationResult : ScriptResult
    {
        /// <summary>
        /// Throws if Result is null or is not a bool.
        /// </summary>
        public bool IsValid => (bool)Result;

        /// <summary>
        /// Readable only when Error is set.
        /// </summary>
        public string ValidationMessage => Error.Message;
    }
}
