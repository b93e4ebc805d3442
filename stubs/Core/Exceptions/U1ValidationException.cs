// Stand-in for EVSANO.Core (the maker's package, not served): only the members this library calls.
using System;

namespace EVSANO.Core.Exceptions
{
    /// <summary>
    /// A validation failure whose message is meant for the user.
    /// </summary>
    public class U1ValidationException : Exception
    {
        public U1ValidationException(string message) : base(message)
        {
        }
    }
}
