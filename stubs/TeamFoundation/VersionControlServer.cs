// Stand-in for the Team Foundation client and server (see README.md): items are the files and
// folders under <folder>/$/, history is <folder>/changesets.json, workspaces are kept in
// <folder>/workspaces.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class VersionControlServer
    {
        private readonly string folder;

        internal VersionControlServer(string folder)
        {
            this.folder = folder;
        }

        public event EventHandler<ExceptionEventArgs> NonFatalError;

        public Workspace[] QueryWorkspaces(string workspaceName, string workspaceOwner, string computer)
        {
            return LoadWorkspaces().Where(w => Matches(w.Name, workspaceName) && Matches(w.OwnerDisplayName, workspaceOwner) && Matches(w.Computer, computer)).ToArray();
        }

        public Workspace CreateWorkspace(string name, string owner, string comment)
        {
            List<Workspace> workspaces = LoadWorkspaces();
            Workspace workspace = new Workspace { Name = name, OwnerDisplayName = owner, Computer = Environment.MachineName, Comment = comment, Server = this };
            workspaces.Add(workspace);
            SaveWorkspaces(workspaces);
            return workspace;
        }

        public bool DeleteWorkspace(string workspaceName, string workspaceOwner)
        {
            List<Workspace> workspaces = LoadWorkspaces();
            bool deleted = workspaces.RemoveAll(w => Matches(w.Name, workspaceName) && Matches(w.OwnerDisplayName, workspaceOwner)) > 0;
            SaveWorkspaces(workspaces);
            return deleted;
        }

        public Workspace GetWorkspace(string workspaceName, string workspaceOwner)
        {
            return QueryWorkspaces(workspaceName, workspaceOwner, null).FirstOrDefault()
                ?? throw new InvalidOperationException("Workspace " + workspaceName + ";" + workspaceOwner + " does not exist.");
        }

        /// <summary>
        /// The item at path and everything under it, folders before their content, then the
        /// deleted files there: those whose last change is a Delete and that are no longer present.
        /// </summary>
        public ItemSet GetItems(string path, VersionSpec version, RecursionType recursion, DeletedState deletedState, ItemType itemType)
        {
            // The version, recursion, deletedState and itemType arguments are ignored, and this
            // stub always lists the current files under path at full depth. The public GetItems
            // returns items at the given version and depth.
            List<Item> items = new List<Item>();
            AddItems(path, LocalFile(path), items);

            foreach (var last in LoadChangesets().SelectMany(c => c.Changes.Select(change => new { Changeset = c, Change = change }))
                .GroupBy(x => x.Change.Item.ServerItem, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.OrderBy(x => x.Changeset.ChangesetId).Last()))
            {
                string serverItem = last.Change.Item.ServerItem;
                if (last.Change.ChangeType == ChangeType.Delete && IsUnder(serverItem, path) && !File.Exists(LocalFile(serverItem)))
                {
                    items.Add(new Item { ServerItem = serverItem, ItemType = ItemType.File, DeletionId = last.Changeset.ChangesetId, CheckinDate = last.Changeset.CreationDate });
                }
            }

            return new ItemSet { Items = items.ToArray() };
        }

        /// <summary>
        /// The changesets that touch path, created within [versionFrom, versionTo], newest first
        /// unless sortAscending, at most maxCount. A versionTo of Latest sets no end.
        /// </summary>
        public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user,
            VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode, bool includeDownloadInfo, bool sortAscending)
        {
            // Only a DateVersionSpec is accepted as versionFrom here, and any other spec throws
            // InvalidCastException. The version, deletionId, recursion, user and flag arguments
            // are ignored, whereas the public QueryHistory also takes changeset specs and honours
            // them.
            DateTime from = ((DateVersionSpec)versionFrom).Date;
            DateTime to = (versionTo as DateVersionSpec)?.Date ?? DateTime.MaxValue;
            var changesets = LoadChangesets().Where(c => c.CreationDate >= from && c.CreationDate <= to && c.Changes.Any(change => IsUnder(change.Item.ServerItem, path)));
            changesets = sortAscending ? changesets.OrderBy(c => c.CreationDate) : changesets.OrderByDescending(c => c.CreationDate);
            return changesets.Take(maxCount).ToArray();
        }

        internal void RaiseNonFatalError(ExceptionEventArgs e)
        {
            NonFatalError?.Invoke(this, e);
        }

        internal List<Workspace> LoadWorkspaces()
        {
            string file = Path.Combine(folder, "workspaces.json");
            List<Workspace> workspaces = File.Exists(file) ? JsonSerializer.Deserialize<List<Workspace>>(File.ReadAllText(file)) : new List<Workspace>();
            workspaces.ForEach(w => w.Server = this);
            return workspaces;
        }

        internal void SaveWorkspaces(List<Workspace> workspaces)
        {
            File.WriteAllText(Path.Combine(folder, "workspaces.json"), JsonSerializer.Serialize(workspaces, new JsonSerializerOptions { WriteIndented = true }));
        }

        private List<Changeset> LoadChangesets()
        {
            string file = Path.Combine(folder, "changesets.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<List<Changeset>>(File.ReadAllText(file)) : new List<Changeset>();
        }

        private void AddItems(string serverItem, string file, List<Item> items)
        {
            if (Directory.Exists(file))
            {
                // CheckinDate here is the last write time on disk, not the check-in date of a
                // changeset as in the public Item.
                items.Add(new Item { ServerItem = serverItem, ItemType = ItemType.Folder, CheckinDate = Directory.GetLastWriteTime(file) });
                foreach (string entry in Directory.GetFileSystemEntries(file).OrderBy(e => e, StringComparer.Ordinal))
                {
                    AddItems(serverItem + "/" + Path.GetFileName(entry), entry, items);
                }
            }
            else if (File.Exists(file))
            {
                items.Add(new Item { ServerItem = serverItem, ItemType = ItemType.File, CheckinDate = File.GetLastWriteTime(file), File = file });
            }
        }

        private string LocalFile(string serverItem)
        {
            return Path.Combine(folder, serverItem.TrimStart('/'));
        }

        private static bool Matches(string value, string filter)
        {
            return filter == null || string.Equals(value, filter, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsUnder(string item, string path)
        {
            return string.Equals(item, path, StringComparison.OrdinalIgnoreCase) || item.StartsWith(path.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase);
        }
    }
}
