/*
 * Declares an exception type for PF errors, with a default constructor and a message-only
 * constructor.
 */
using System;

namespace PF.OriginalException
{
    /// <summary>
    /// PF独自の例外です。
    /// </summary>
    public class DorsalioException : Exception
    {
        public DorsalioException()
        {
        }

        public DorsalioException(string message) : base(message)
        {
        }
    }
}
