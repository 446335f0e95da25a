using System;

namespace ALRITRA.Library.Lang
{
    /// <summary>
    /// An error raised by the library with a message of its own.
    /// </summary>
    [Serializable]
    public class LangException : Exception
    {
        public LangException(string message)
            : base(message)
        {
        }
    }
}
