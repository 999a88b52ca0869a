/*
 * End-to-end tests that start the built TfsGet program as a child process and check its exit code,
 * standard output and standard error. xUnit makes a new instance for each test. The constructor
 * therefore lays out a fresh temporary root holding a server folder ($/Proj/a.txt, an empty
 * $/Proj/sub and changesets.json) and a local folder path, and Dispose removes the whole root. Run
 * puts the test's words first and the -server and -login switches last. CreateAndMap builds on Run
 * to give a workspace its mapping.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Evlemex.VsOnline.Tests
{
    /// <summary>
    /// Runs the built program as a build server would, against a stand-in server folder laid out
    /// for each test.
    /// </summary>
    public class TfsGetTests : IDisposable
    {
        /// <summary>
        /// gone.txt is added in changeset 1 and deleted in 3, and a.txt is added in 2. Since
        /// gone.txt has no file on disk, the stub's GetItems lists it as deleted with DeletionId 3.
        /// The dates Jan 10, Feb 1 and Mar 1 decide which changesets the history ranges take.
        /// </summary>
        private const string Changesets = @"[
  { ""ChangesetId"": 1, ""CommitterDisplayName"": ""alice"", ""CreationDate"": ""2026-01-10T09:00:00Z"", ""Comment"": ""first"",
    ""Changes"": [ { ""ChangeType"": ""Add"", ""Item"": { ""ServerItem"": ""$/Proj/gone.txt"" } } ] },
  { ""ChangesetId"": 2, ""CommitterDisplayName"": ""bob"", ""CreationDate"": ""2026-02-01T10:00:00Z"", ""Comment"": ""second"",
    ""Changes"": [ { ""ChangeType"": ""Add"", ""Item"": { ""ServerItem"": ""$/Proj/a.txt"" } } ] },
  { ""ChangesetId"": 3, ""CommitterDisplayName"": ""alice"", ""CreationDate"": ""2026-03-01T11:00:00Z"", ""Comment"": ""third"",
    ""Changes"": [ { ""ChangeType"": ""Delete"", ""Item"": { ""ServerItem"": ""$/Proj/gone.txt"" } } ] } ]";

        /// <summary>
        /// A GUID in the name keeps each test's folder apart from every other run.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "tfsget-" + Guid.NewGuid().ToString("N"));
        private readonly string collection;
        private readonly string local;

        public TfsGetTests()
        {
            collection = Path.Combine(root, "collection");
            local = Path.Combine(root, "local");
            // sub stays empty, so it shows up only as a folder item, which the map test sees as a
            // "Creating Directory" line.
            Directory.CreateDirectory(Path.Combine(collection, "$", "Proj", "sub"));
            File.WriteAllText(Path.Combine(collection, "$", "Proj", "a.txt"), "A2");
            File.WriteAllText(Path.Combine(collection, "changesets.json"), Changesets);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Runs the program with args, then the server and login.
        /// </summary>
        private (int Code, string Out, string Error) Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Evlemex.VsOnline.TfsGet.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            // The collection is passed as a file URL, the form the stub connection needs before it
            // will authenticate.
            start.ArgumentList.Add("-server:" + new Uri(collection).AbsoluteUri);
            // bob is also the owner that -workspace falls back to when none is given.
            start.ArgumentList.Add("-login:bob,secret");

            using Process process = Process.Start(start);
            // Standard error is read in the background while standard output is read to its end.
            // This way a full error pipe cannot stall the child while the test waits on output.
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output, error.Result);
        }

        private (int Code, string Out, string Error) CreateAndMap(string workspace)
        {
            // One run creates ws1;bob and maps $/Proj to the local folder. The -workspace switch
            // follows the workfold operands and is applied after parsing.
            return Run("workspace", "-new", workspace + ";bob", "workfold", "-map", "$/Proj", local, "-workspace:" + workspace);
        }

        [Fact]
        public void Help_PrintsUsageAndExitsZero()
        {
            var result = Run("-H");

            Assert.Equal(0, result.Code);
            Assert.Contains("workfold -map {serverPath} {localPath}", result.Out);
        }

        [Fact]
        public void Workspaces_ListsThemAndNoneIsAnError()
        {
            // Before any workspace exists there is no workspaces.json, so the listing is empty.
            Assert.Contains("No workspaces found", Run("workspaces").Out);
            Run("workspace", "-new", "ws1;bob");

            var result = Run("workspaces", "-format:detailed");

            Assert.Equal(0, result.Code);
            Assert.Matches(@"ws1\s+bob\s+" + Environment.MachineName, result.Out);
        }

        [Fact]
        public void WorkspaceNew_CreatesItOnce()
        {
            Assert.Matches(@"ws1\s+bob\s+" + Environment.MachineName, Run("workspace", "-new", "ws1;bob").Out);
            Assert.Contains("Ignored workspace creation. Workspace already exists!", Run("workspace", "-new", "ws1;bob").Out);
        }

        [Fact]
        public void WorkspaceDelete_DeletesItOnce()
        {
            Run("workspace", "-new", "ws1;bob");

            Assert.Contains("Workspace deleted: ws1", Run("workspace", "-delete", "ws1;bob").Out);
            Assert.Contains("Ignored workspace deletion. Workspace does not exist!", Run("workspace", "-delete", "ws1;bob").Out);
        }

        [Fact]
        public void WorkspaceNewAndWorkfoldMap_InOneRun_MapAndDownload()
        {
            Directory.CreateDirectory(local);
            // A local gone.txt stands for a file already deleted on the server, so the download
            // after mapping must remove it.
            File.WriteAllText(Path.Combine(local, "gone.txt"), "deleted on the server");

            var result = CreateAndMap("ws1");

            Assert.Equal(0, result.Code);
            Assert.Contains("Workspace mapped to local path!", result.Out);
            Assert.Contains("Creating Directory: " + Path.Combine(local, "sub"), result.Out);
            Assert.Equal("A2", File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.False(File.Exists(Path.Combine(local, "gone.txt")));
            // Mapping the same path into the same workspace again is reported, not raised as a
            // conflict.
            Assert.Contains("Workspace already mapped with local path!", Run("workfold", "-map", "$/Proj", local, "-workspace:ws1").Out);
        }

        [Fact]
        public void Get_OverwritesOlderLocalFile_AndRemovesDeletedOne()
        {
            // An earlier workspace whose only folder is cloaked, so it has no local path.
            File.WriteAllText(Path.Combine(collection, "workspaces.json"),
                @"[ { ""Name"": ""old"", ""OwnerDisplayName"": ""bob"", ""Folders"": [ { ""ServerItem"": ""$/Proj/sub"", ""LocalItem"": null } ] } ]");
            // The cloaked entry's null LocalItem equals no path, so Map finds no conflict and adds
            // ws1 beside it.
            CreateAndMap("ws1");
            string file = Path.Combine(local, "a.txt");
            File.WriteAllText(file, "stale");
            File.WriteAllText(Path.Combine(local, "gone.txt"), "deleted on the server");
            // Dating the stale copy to 2020 makes it older than the server's file.
            File.SetLastWriteTime(file, new DateTime(2020, 1, 1));

            var result = Run("get", local);

            Assert.Equal(0, result.Code);
            Assert.Contains("Get latest done!", result.Out);
            Assert.Equal("A2", File.ReadAllText(file));
            Assert.False(File.Exists(Path.Combine(local, "gone.txt")));
        }

        [Fact]
        public void History_ShowsRangeNewestFirst_OrNoEntries()
        {
            // Jan 15 to Dec 31, 2026 takes changesets 2 and 3 but not 1 (Jan 10). Newest first
            // puts 3 before 2.
            string output = Run("history", "$/Proj", "-version:D2026-01-15T00:00:00Z~D2026-12-31T00:00:00Z").Out;

            Assert.True(output.IndexOf("Changeset: 3") < output.IndexOf("Changeset: 2"));
            Assert.Contains(" Delete $/Proj/gone.txt", output);
            Assert.DoesNotContain("Changeset: 1", output);
            Assert.Contains("No history entries", Run("history", "$/Proj", "-version:D2020-01-01T00:00:00Z~D2020-12-31T00:00:00Z").Out);
            // A lone start date leaves VersionTo null, and changeset 3 (Mar 1) lies after Feb 15.
            Assert.Contains("Changeset: 3", Run("history", "$/Proj", "-version:D2026-02-15T00:00:00Z").Out);
        }

        /// <summary>
        /// The rows are, in order: a word the parser does not know, a month of 13 that ParseDate
        /// rejects, a workfold whose next word is a switch so Workfold stays null, and a get for a
        /// path no workspace maps. Each expects its message plus the usage text and exit code 1.
        /// </summary>
        [Theory]
        [InlineData("Unknown argument: bogus", "workspaces", "bogus")]
        [InlineData("D2026-13-01T00:00:00Z", "history", "$/Proj", "-version:D2026-13-01T00:00:00Z~D2026-12-31T00:00:00Z")]
        [InlineData("Workfold parameter arguments missing!", "workfold", "-map", "-workspace:ws1")]
        [InlineData("Workspace not found for local path /no/such/folder", "get", "/no/such/folder")]
        public void Errors_PrintMessageAndUsage_AndExitOne(string message, params string[] args)
        {
            var result = Run(args);

            Assert.Equal(1, result.Code);
            Assert.Contains(message, result.Out);
            Assert.Contains("Accepted date format is", result.Out);
        }

        [Fact]
        public void MissingServerFolder_FailsAuthentication()
        {
            // Without the server folder the stub's Authenticate throws, which the program reports
            // as an authentication failure.
            Directory.Delete(collection, true);

            var result = Run("workspaces");

            Assert.Equal(1, result.Code);
            Assert.Contains("TFS Authentication Failed", result.Out);
        }

        [Fact]
        public void WorkfoldMap_LocalFolderOfAnotherWorkspace_GivesConflict()
        {
            CreateAndMap("ws1");

            // ws2 maps the same local folder as ws1, so Map throws MappingConflictException naming
            // ws1.
            Assert.Contains("is already mapped in workspace ws1", CreateAndMap("ws2").Out);
        }

        [Fact]
        public void Get_NonFatalErrorGoesToStderr_AndRunCarriesOn()
        {
            CreateAndMap("ws1");
            File.Delete(Path.Combine(local, "a.txt"));
            // A directory where a.txt belongs makes the file copy fail. Workspace.Get catches that
            // and raises NonFatalError, and the test expects the report on standard error with
            // exit code still 0.
            Directory.CreateDirectory(Path.Combine(local, "a.txt"));

            var result = Run("get", local);

            Assert.Equal(0, result.Code);
            Assert.StartsWith("Exception: ", result.Error);
            Assert.Contains("Get latest done!", result.Out);
        }
    }
}
