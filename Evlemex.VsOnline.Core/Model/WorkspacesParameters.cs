/*
 * Pairs a WorkspaceFormatType value with three settable strings, which stay null unless assigned.
 */
namespace Evlemex.VsOnline.Core.Model
{
    public class WorkspacesParameters
    {
        public WorkspaceFormatType Format { get; set; }
        public string WorkspaceName { get; set; }
        public string Owner { get; set; }
        public string Computer { get; set; }
    }
}
