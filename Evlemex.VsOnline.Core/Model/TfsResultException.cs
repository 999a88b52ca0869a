using System;

namespace Evlemex.VsOnline.Core.Model
{
    /// <summary>
    /// The server gave no result for the request.
    /// </summary>
    public class TfsResultException : Exception
    {
        public TfsResultException(string message) : base(message) { }
    }
}
