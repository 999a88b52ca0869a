// Stand-in for the Team Foundation client and server (see README.md): a workspace as kept in the
// server folder's workspaces.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class Workspace
    {
        public string Name { get; set; }
        public string OwnerDisplayName { get; set; }
        public string Computer { get; set; }
        public string Comment { get; set; }
        public List<WorkingFolder> Folders { get; set; } = new List<WorkingFolder>();

        [JsonIgnore]
        internal VersionControlServer Server { get; set; }

        /// <summary>
        /// True when localPath is a mapped folder or lies under one.
        /// </summary>
        public bool IsLocalPathMapped(string localPath)
        {
            string local = Path.GetFullPath(localPath);
            return Folders.Any(f => VersionControlServer.IsUnder(local, f.LocalItem));
        }

        public void Map(string serverItem, string localItem)
        {
            string local = Path.GetFullPath(localItem);
            List<Workspace> workspaces = Server.LoadWorkspaces();
            Workspace other = workspaces.FirstOrDefault(w => !IsSame(w) && w.Folders.Any(f => string.Equals(f.LocalItem, local, StringComparison.OrdinalIgnoreCase)));
            if (other != null)
            {
                throw new MappingConflictException("The path " + local + " is already mapped in workspace " + other.Name + ";" + other.OwnerDisplayName + ".");
            }

            Folders.Add(new WorkingFolder { ServerItem = serverItem, LocalItem = local });
            workspaces[workspaces.FindIndex(IsSame)] = this;
            Server.SaveWorkspaces(workspaces);
        }

        /// <summary>
        /// Writes every mapped item over what is in its local folder and removes the local copies
        /// of deleted items. What fails is reported through NonFatalError, and the get goes on.
        /// </summary>
        public void Get(VersionSpec versionSpec, GetOptions options)
        {
            // versionSpec and options are ignored, so every mapped item is copied over its local
            // copy on each call. The public Get fetches the requested version and skips items
            // already current in the workspace.
            foreach (WorkingFolder folder in Folders)
            {
                Item[] items = Server.GetItems(folder.ServerItem, versionSpec, RecursionType.Full, DeletedState.Any, ItemType.Any).Items;
                if (items.Length == 0)
                {
                    Server.RaiseNonFatalError(new ExceptionEventArgs { Failure = new Failure { Message = "No items match " + folder.ServerItem } });
                }

                foreach (Item item in items)
                {
                    string local = Path.Combine(folder.LocalItem, item.ServerItem.Substring(folder.ServerItem.Length).TrimStart('/'));
                    try
                    {
                        if (item.ItemType == ItemType.Folder)
                            Directory.CreateDirectory(local);
                        else if (item.DeletionId > 0)
                            File.Delete(local);
                        else
                            item.DownloadFile(local);
                    }
                    catch (Exception ex)
                    {
                        Server.RaiseNonFatalError(new ExceptionEventArgs { Exception = ex });
                    }
                }
            }
        }

        private bool IsSame(Workspace workspace)
        {
            return string.Equals(workspace.Name, Name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(workspace.OwnerDisplayName, OwnerDisplayName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
