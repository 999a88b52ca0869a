/*
 * Carries two settable strings with no validation; either may stay null.
 */
namespace Evlemex.VsOnline.Core.Model
{
    public class WorkspaceDeleteParameters
    {
        public string WorkspaceName { get; set; }
        public string Owner { get; set; }
    }
}
