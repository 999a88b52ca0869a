/*
 * Bundles three settable strings with no defaults or validation; unset ones remain null.
 */
namespace Evlemex.VsOnline.Core.Model
{
    public class WorkspaceCreateParameters
    {
        public string WorkspaceName { get; set; }
        public string Owner { get; set; }
        public string Computer { get; set; }
    }
}
