using System.Net;

namespace Evlemex.VsOnline.Core.Model
{
    /// <summary>
    /// Parsed command line: each action is a flag with its own option object, which stays null
    /// when the action's operands are missing.
    /// </summary>
    public class TfsParameters
    {
        public string ServerUrl { get; set; }
        public string LoginName { get; set; }
        public NetworkCredential Credentials { get; set; }
        public bool Silent { get; set; }
        public bool IsWorkspaces { get; set; }
        public WorkspacesParameters Workspaces { get; set; }
        public bool IsCreateWorkspace { get; set; }
        public WorkspaceCreateParameters WorkspaceCreate { get; set; }
        public bool IsDeleteWorkspace { get; set; }
        public WorkspaceDeleteParameters WorkspaceDelete { get; set; }
        public bool IsWorkfold { get; set; }
        public WorkfoldParameters Workfold { get; set; }
        public bool IsGetLatestVersion { get; set; }
        public LatestVersionParameters LatestVersion { get; set; }
        public bool IsGetHistory { get; set; }
        public HistoryParameters History { get; set; }
    }
}
