/*
 * Same shape as DorsalioException: an Exception subclass with only a default and a message
 * constructor.
 */
using System;

namespace PF.OriginalException
{
    /// <summary>
    /// PF独自の例外です。
    /// </summary>
    public class KbnException : Exception
    {
        public KbnException()
        {
        }

        public KbnException(string message) : base(message)
        {
        }
    }
}
