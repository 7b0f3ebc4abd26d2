using System;

namespace BRATEZA
{
    /// <summary>
    /// Error raised by the BRATEZA API.
    /// </summary>
    public class BRATEZAException : Exception
    {
        public BRATEZAException(string message)
            : base(message)
        { }
    }
}
