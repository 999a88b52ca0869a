using System;

namespace Evlemex.VsOnline.Core.Model
{
    /// <summary>
    /// Connecting to the server at ServerUrl failed; the cause is the inner exception.
    /// </summary>
    public class AuthenticationFailureException : Exception
    {
        public AuthenticationFailureException(string message, string serverUrl, Exception innerException)
            : base(message, innerException)
        {
            ServerUrl = serverUrl;
        }

        public string ServerUrl { get; }
    }
}
