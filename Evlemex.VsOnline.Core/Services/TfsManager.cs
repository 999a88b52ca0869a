using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Evlemex.VsOnline.Core.Model;


namespace Evlemex.VsOnline.Core.Services
{
    /// <summary>
    /// Each instance keeps at most one authenticated connection. Each public method connects on
    /// demand and reports server non-fatal errors through OnNonFatalError.
    /// </summary>
    public sealed class TfsManager
    {

        #region Fields

        /// <summary>
        /// Server project path.
        /// </summary>
        private static string serverProjectPath = string.Empty;

        #endregion

        #region Properties

        /// <summary>
        /// Current TFS Team project collection
        /// </summary>
        private TfsTeamProjectCollection CurrentTfsTeamProjectCollection { get; set; }
          
        /// <summary>
        /// Current TFS version control server
        /// </summary>
        private VersionControlServer VersionControlServer { get; set; }
         
        #endregion

        #region Public

        /// <summary>
        /// The non fatal error event.
        /// </summary>
        public event NonFataErrorHandler OnNonFatalError;

        /// <summary>
        /// The non fatal error handler.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        public delegate void NonFataErrorHandler(object sender, ExceptionEventArgs e);


        /// <summary>
        ///  Retrieves the workspaces.
        /// </summary>
        /// <param name="tfsParameters">
        /// The tfs parameters.
        /// </param>
        /// <exception cref="Evlemex.VsOnline.Core.Model.MissingArgumentException"></exception>
        public string GetWorkspaces(TfsParameters tfsParameters)
        {
            // The command flag is checked before its argument object, so the two failures give
            // different messages.
            if (!tfsParameters.IsWorkspaces)
            {
                throw new MissingArgumentException("Workspace parameter not found!");
            }

            if (tfsParameters.Workspaces == null)
            {
                throw new MissingArgumentException("Workspace parameter arguments missing!");
            }

            // Connects to TFS Server
            ConnectTfsServer(tfsParameters);

            Workspace[] workSpaces = VersionControlServer.QueryWorkspaces(tfsParameters.Workspaces.WorkspaceName, tfsParameters.Workspaces.Owner, tfsParameters.Workspaces.Computer);

            // An empty result is an error here, whereas CreateWorkspace treats it as permission to
            // create.
            if (workSpaces == null || workSpaces.Length == 0)
            {
                throw new TfsResultException("No workspaces found");
            }

            string resultAsString = string.Format("\nCollection: " + tfsParameters.ServerUrl + "\n");

            resultAsString += string.Format("Workspace                    Owner                   Computer        Comment         \n");

            resultAsString += string.Format("--------------------------   ----------------------  --------------- ----------------\n");

            var outputFormat = "{0}             {1}             {2}         {3}";
            foreach (var workSpace in workSpaces)
            {

                resultAsString += (string.Format(outputFormat, workSpace.Name, workSpace.OwnerDisplayName, workSpace.Computer, workSpace.Comment) + "\n");

            }
            resultAsString += ("\n\n");
            return resultAsString;
        }

        /// <summary>
        /// Creates the workspace.
        /// </summary>
        /// <param name="tfsParameters">
        /// The tfs parameters.
        /// </param>
        public string CreateWorkspace(TfsParameters tfsParameters)
        {
            if (!tfsParameters.IsCreateWorkspace)
            {
                throw new MissingArgumentException("Create Workspace parameter not found!");
            }

            if (tfsParameters.WorkspaceCreate == null)
            {
                throw new MissingArgumentException("Workspace Create parameter arguments missing!");
            }

            // Connects to TFS Server
            ConnectTfsServer(tfsParameters);

            Workspace[] workSpaces = VersionControlServer.QueryWorkspaces(tfsParameters.WorkspaceCreate.WorkspaceName, tfsParameters.WorkspaceCreate.Owner, tfsParameters.WorkspaceCreate.Computer);

            // The existence check also filters by computer, so a workspace with the same name and
            // owner on another computer does not block creation.
            if (workSpaces == null || workSpaces.Length == 0)
            {

                Workspace workSpace = VersionControlServer.CreateWorkspace(tfsParameters.WorkspaceCreate.WorkspaceName, tfsParameters.WorkspaceCreate.Owner, "Created By Evlemex.VsOnline.TFGet.Exe");

                string resultAsString = string.Format("\nCollection: " + tfsParameters.ServerUrl + "\n");

                resultAsString += string.Format("Workspace                    Owner                   Computer        Comment         \n");

                resultAsString += string.Format("--------------------------   ----------------------  --------------- ----------------\n");

                var outputFormat = "{0}             {1}             {2}         {3}";


                resultAsString += (string.Format(outputFormat, workSpace.Name, workSpace.OwnerDisplayName, workSpace.Computer, workSpace.Comment) + "\n");


                resultAsString += ("\n\n");

                return resultAsString;
            }
            else
            {
                return "Ignored workspace creation. Workspace already exists!\n\n";
            }
        }


        /// <summary>
        /// Deletes the workspace.
        /// </summary>
        /// <param name="tfsParameters">
        /// The tfs parameters.
        /// </param>
        /// <exception cref="Evlemex.VsOnline.Core.Model.MissingArgumentException"></exception>
        public string DeleteWorkspace(TfsParameters tfsParameters)
        {
            if (!tfsParameters.IsDeleteWorkspace)
            {
                throw new MissingArgumentException("Delete Workspace parameter not found!");
            }

            if (tfsParameters.WorkspaceDelete == null)
            {
                throw new MissingArgumentException("Workspace Delete parameter arguments missing!");
            }

            // Connects to TFS Server
            ConnectTfsServer(tfsParameters);

            // Passing null for the computer matches the workspace on any computer.
            Workspace[] workSpaces = VersionControlServer.QueryWorkspaces(tfsParameters.WorkspaceDelete.WorkspaceName, tfsParameters.WorkspaceDelete.Owner, null);

            if (workSpaces != null && workSpaces.Length > 0)
            {
                bool workSpaceDeleted = VersionControlServer.DeleteWorkspace(tfsParameters.WorkspaceDelete.WorkspaceName, tfsParameters.WorkspaceDelete.Owner);
                if (workSpaceDeleted)
                    return "Workspace deleted: " + tfsParameters.WorkspaceDelete.WorkspaceName + "\n";
                else
                    return "Unable to delete Workspace: " + tfsParameters.WorkspaceDelete.WorkspaceName + "\n";
            }
            else
            {
                return "Ignored workspace deletion. Workspace does not exist!\n\n";
            }

        }


        /// <summary>
        /// Maps the workspace to repository.
        /// </summary>
        /// <param name="tfsParameters">
        /// The tfs parameters.
        /// </param>
        /// <exception cref="Evlemex.VsOnline.Core.Model.MissingArgumentException"></exception>
        public string MapWorkspace(TfsParameters tfsParameters)
        {
            // The field is static, so the last non-null Workfold path is shared by all instances.
            // It is set before the argument checks below.
            serverProjectPath = tfsParameters.Workfold != null ? tfsParameters.Workfold.ServerProjectPath : serverProjectPath;

            if (!tfsParameters.IsWorkfold)
            {
                throw new MissingArgumentException("Workfold parameter not found!");
            }

            if (tfsParameters.Workfold == null)
            {
                throw new MissingArgumentException("Workfold parameter arguments missing!");
            }

            // Connects to TFS Server
            ConnectTfsServer(tfsParameters);

            var workspace = VersionControlServer.GetWorkspace(tfsParameters.Workfold.Workspace, tfsParameters.Workfold.Owner);

            // Any existing mapping of the target path counts, whatever server path it points to,
            // and leaves the workspace unchanged.
            bool fileMapped = workspace.IsLocalPathMapped(tfsParameters.Workfold.TargetPath);
            if (!fileMapped)
            {
                try
                {
                       workspace.Map(tfsParameters.Workfold.ServerProjectPath, tfsParameters.Workfold.TargetPath);

                        return "\nWorkspace mapped to local path!\n\n";
                     
                }
                catch (MappingConflictException mex)
                {
                    // A mapping conflict is reported as text rather than thrown, so the caller
                    // sees it as a normal result.
                    return "\n" + mex.Message + "\n\n";
                }
            }
            else
            {
                return "\nWorkspace already mapped with local path!\n\n";
            }
        }

        /// <summary>
        ///  Downloads the latest files.
        /// </summary>
        /// <param name="tfsParameters">
        /// The tfs parameters.
        /// </param>
        public void DownloadLatestFiles(TfsParameters tfsParameters)
        {
            // Connects to TFS Server
            ConnectTfsServer(tfsParameters);

            // DeletedState.Any also returns items deleted on the server, so their local copies can
            // be removed below. RecursionType.Full walks the whole subtree.
            ItemSet items = VersionControlServer.GetItems(
                tfsParameters.Workfold.ServerProjectPath,
                VersionSpec.Latest,
                RecursionType.Full,
                DeletedState.Any,
                ItemType.Any);

            foreach (Item item in items.Items)
            {
                string localItemPath = this.GetLocalFilePath(tfsParameters.Workfold.ServerProjectPath, item, tfsParameters.Workfold.TargetPath);
                switch (item.ItemType)

                {
                    // ItemType.Any is treated as an error, so one such item stops the whole sync
                    // partway through.
                    case ItemType.Any:
                        throw new ArgumentOutOfRangeException("ItemType.Any - not sure what to do with this");
                    case ItemType.File:

                        if (File.Exists(localItemPath))
                        {
                            // Local file exists already

                            if (item.DeletionId > 0)
                            {
                                // Remote item deleted now delete file locally
                                File.Delete(localItemPath);
                                if (!tfsParameters.Silent) Console.WriteLine("Deleting from local: '{0}'", localItemPath );
                            }
                            else
                            {
                                // Check to see if remote file is newer than local file
                                FileInfo fileInfo = new FileInfo(localItemPath);
                                // Only timestamps are compared. A local file written after the
                                // check-in is kept even if its content differs from the server.
                                if (fileInfo.LastWriteTime < item.CheckinDate)
                                {
                                    // Remote file is newer than local file so get the latest version
                                    item.DownloadFile(localItemPath);

                                    if (!tfsParameters.Silent) Console.WriteLine("Getting: '{0}'", localItemPath);
                                }
                            }

                        }
                        else
                        {
                            // Local file does not exist
                            if (item.DeletionId <= 0)
                            {
                                // Remote file exists but doesn't exist locally so download
                                if (!tfsParameters.Silent) Console.WriteLine("Getting: '{0}'", localItemPath);

                                item.DownloadFile(localItemPath);
                            }
                        }

                        break;
                    case ItemType.Folder:
                        if (!Directory.Exists(localItemPath))
                        {
                            // Create folder if it doesn't exist
                            if (!tfsParameters.Silent) Console.WriteLine("Creating Directory: {0}", localItemPath);

                            Directory.CreateDirectory(localItemPath);
                        }
                        break;
                    default:
                        break;
                }
            }

        }

        /// <summary>
        /// Gets the latest workdfolder version to local worksapace.
        /// </summary>
        /// <param name="tfsParameters">
        /// The tfs parameters.
        /// </param>
        /// <exception cref="Evlemex.VsOnline.Core.Model.MissingArgumentException">Get parameter not found!</exception>
        /// <exception cref="Evlemex.VsOnline.Core.Model.MissingArgumentException">Get parameter arguments missing!</exception>
        public void GetLatestVersion(TfsParameters tfsParameters)
        {
            if (!tfsParameters.IsGetLatestVersion)
            {
                throw new MissingArgumentException("Get parameter not found!");
            }

            if (tfsParameters.LatestVersion == null)
            {
                throw new MissingArgumentException("Get parameter arguments missing!");
            }
            // Connects to TFS Server
            ConnectTfsServer(tfsParameters);

            // Workspaces of LoginName on any computer are searched.
            var workspaces = VersionControlServer.QueryWorkspaces(null, tfsParameters.LoginName, null);
            // The target path matches a mapped folder case-insensitively and ignoring surrounding
            // spaces, but only as a whole path. A subfolder of a mapping does not match, nor does a
            // cloaked folder, which has no local path. If several workspaces match, the first one is used.
            var workspace = workspaces.FirstOrDefault(ws => ws.Folders.Any(f => f.LocalItem?.ToLower().Trim() == tfsParameters.LatestVersion.TargetPath.ToLower().Trim()));
            if (workspace != null)
            {
                // Overwrite lets the get replace local files that are writable.
                workspace.Get(VersionSpec.Latest, GetOptions.Overwrite);
            }
            else
            {
                throw new WorkspaceNotFoundException("Workspace not found for local path " + tfsParameters.LatestVersion.TargetPath);
            }


        }

        /// <summary>
        /// Gets the local Workspace version history.
        /// </summary>
        /// <param name="tfsParameters">
        /// The tfs parameters.
        /// </param>
        /// <exception cref="Evlemex.VsOnline.Core.Model.MissingArgumentException">Get history parameter not found!</exception>
        public string GetHistory(TfsParameters tfsParameters)
        {
            if (!tfsParameters.IsGetHistory)
            {
                throw new MissingArgumentException("get history parameter not found!");
            }

            if (tfsParameters.History == null)
            {
                throw new MissingArgumentException("History parameter arguments missing!");
            }

            // Connects to TFS Server
            ConnectTfsServer(tfsParameters);

            string resultAsString = string.Empty;
           


            // Arguments after the slot: at most 5 changesets, changes included so Changes is
            // filled below, slot mode, download info, and sortAscending false, which puts the
            // newest first. A missing start date becomes DateTime's default value, and a missing end
            // date the latest version.
            var history = VersionControlServer.QueryHistory(
                    tfsParameters.History.ServerProjectPath,
                    VersionSpec.Latest,
                    0, /* deletion id */
                    RecursionType.Full,
                    null,
                    new DateVersionSpec(tfsParameters.History.VersionFrom ?? new DateTime()),
                    tfsParameters.History.VersionTo.HasValue ? new DateVersionSpec(tfsParameters.History.VersionTo.Value) : VersionSpec.Latest,
                    5,
                    true,
                    true,
                    true,
                    false);

            // If the result is not a generic Changeset sequence, the cast yields null and the
            // no-history text is returned.
            var changeSet = history as IEnumerable<Changeset>;
            if (changeSet != null && changeSet.Count() > 0)
            {
                foreach (Changeset changeset in changeSet)
                {
                    resultAsString += "--------------------------------------------------------------------------";
                    resultAsString += ("\nChangeset: " + changeset.ChangesetId);
                    resultAsString += ("\nUser: " + changeset.CommitterDisplayName);
                    // With no format provider, the month name follows the current culture.
                    resultAsString += ("\nDate: " + changeset.CreationDate.ToString("dd MMMM yyyy HH:mm:ss"));
                    resultAsString += ("\nComment:\n " + changeset.Comment);
                    resultAsString += ("\nChecked in by: " + changeset.CommitterDisplayName);
                    resultAsString += ("\n\nItems:\n");

                    foreach (Change item in changeset.Changes)
                    {
                        resultAsString += " " + item.ChangeType + " " + item.Item.ServerItem + " \n";
                    }

                    resultAsString += "\n";
                }

            }
            else
            {
                resultAsString += ("\n\nNo history entries were found for the item and version combination specified.");
                resultAsString += ("\nAll files are up to date.\n\n");
            }

            return resultAsString;
        }

        #endregion

        #region Private

        /// <summary>
        /// Connects the TFS server.
        /// </summary>
        /// <param name="tfsParameters">
        /// The tfs paramters.
        /// </param>
        /// <exception cref="Evlemex.VsOnline.Core.Model.AuthenticationFailureException">Authentication Failed</exception>
        private void ConnectTfsServer(TfsParameters tfsParameters)
        {
            // The connection is built once and reused by later calls. It is rebuilt only when none
            // exists or the last one has not authenticated, so a later call's ServerUrl and
            // Credentials are ignored while a connection is held.
            if (CurrentTfsTeamProjectCollection == null ||
                !CurrentTfsTeamProjectCollection.HasAuthenticated)
            {
                var tfsProjectCollection = new TfsTeamProjectCollection(new Uri(tfsParameters.ServerUrl),
                        tfsParameters.Credentials);

                //Authenticate with TFS Service
                try
                {
                    tfsProjectCollection.Authenticate();
                    // Both properties are assigned only after Authenticate succeeds, so a failed
                    // attempt never leaves a half-built connection in place.
                    CurrentTfsTeamProjectCollection = tfsProjectCollection;
                    VersionControlServer = tfsProjectCollection.GetService<VersionControlServer>();
                    // The lambda reads OnNonFatalError each time the server raises an error, so
                    // handlers subscribed after connecting still receive errors. It is attached
                    // once per new connection.
                    VersionControlServer.NonFatalError += (s, e) =>
                    {
                        if (OnNonFatalError != null)
                            OnNonFatalError(s, e);
                    };
                }
                catch (Exception ex)
                {
                    // Clearing both makes the next call try a fresh connection instead of reusing
                    // a failed one.
                    CurrentTfsTeamProjectCollection = null;
                    VersionControlServer = null;
                    tfsProjectCollection.Dispose();

                    throw new AuthenticationFailureException("TFS Authentication Failed", tfsParameters.ServerUrl, ex);
                }
            }
        }

        /// <summary>
        /// Gets the local file path.
        /// </summary>
        /// <param name="serverProjectPath">
        /// The server project path.
        /// </param>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <param name="targetDownloadPath">
        /// The target download path.
        /// </param>
        private string GetLocalFilePath(string serverProjectPath, Item item, string targetDownloadPath)
        {
            // Replace removes every occurrence of the project path, not only the leading one. For
            // example, "$/Proj/src/a.cs" with path "$/Proj" becomes "/src/a.cs", then "src/a.cs".
            string local = item.ServerItem.Replace(serverProjectPath, "");
            // A leading slash has to go, because Path.Combine returns the second argument alone
            // when it is rooted, and the target folder would be lost. The project root itself maps
            // to "", which gives the target path.
            if (local.StartsWith("/")) local = local.TrimStart('/');

            return Path.Combine(targetDownloadPath, local);
        }

        #endregion

    }
}
