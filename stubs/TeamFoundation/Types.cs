// Stand-in for the Team Foundation client and server (see README.md): the types that the project
// names, with only the members that it calls.
using System;
using System.IO;
using System.Text.Json.Serialization;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public enum RecursionType { Full }

    public enum DeletedState { Any }

    public enum ItemType { Any, File, Folder }

    public enum GetOptions { Overwrite }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ChangeType { Add, Edit, Delete }

    public class VersionSpec
    {
        public static VersionSpec Latest { get; } = new VersionSpec();
    }

    public class DateVersionSpec : VersionSpec
    {
        public DateVersionSpec(DateTime date)
        {
            Date = date;
        }

        public DateTime Date { get; }
    }

    /// <summary>
    /// A server item; File is the file that holds its latest version, null for a deleted item.
    /// </summary>
    public class Item
    {
        public string ServerItem { get; set; }
        public ItemType ItemType { get; set; }
        public int DeletionId { get; set; }
        public DateTime CheckinDate { get; set; }
        internal string File { get; set; }

        public void DownloadFile(string localFileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localFileName)));
            System.IO.File.Copy(File, localFileName, true);
        }
    }

    public class ItemSet
    {
        public Item[] Items { get; set; }
    }

    public class Change
    {
        public ChangeType ChangeType { get; set; }
        public Item Item { get; set; }
    }

    /// <summary>
    /// One entry of the server folder's changesets.json.
    /// </summary>
    public class Changeset
    {
        public int ChangesetId { get; set; }
        public string CommitterDisplayName { get; set; }
        public DateTime CreationDate { get; set; }
        public string Comment { get; set; }
        public Change[] Changes { get; set; }
    }

    public class WorkingFolder
    {
        public string ServerItem { get; set; }
        public string LocalItem { get; set; }
    }

    public class Failure
    {
        public string Message { get; set; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
        public Failure Failure { get; set; }
    }

    public class MappingConflictException : Exception
    {
        public MappingConflictException(string message) : base(message) { }
    }
}
