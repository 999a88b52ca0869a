using System;

namespace Evlemex.VsOnline.Core.Model
{
    /// <summary>
    /// A command or its arguments are missing.
    /// </summary>
    public class MissingArgumentException : Exception
    {
        public MissingArgumentException(string message) : base(message) { }
    }
}
