using System;

namespace Evlemex.VsOnline.Core.Model
{
    /// <summary>
    /// No workspace maps the requested local path.
    /// </summary>
    public class WorkspaceNotFoundException : Exception
    {
        public WorkspaceNotFoundException(string message) : base(message) { }
    }
}
