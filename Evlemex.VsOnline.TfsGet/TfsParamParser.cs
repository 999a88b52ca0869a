/*
 * Reads the command-line words into a TfsParameters in one left-to-right pass. Each word is split
 * at its first colon into a lower-cased name and a raw value. Commands (workspaces, workspace,
 * workfold, get, history) pull their following words through Operand, while switches only store
 * their value. The -format, -workspace and -version values are held in locals and applied after
 * the loop, so they take effect wherever they stand relative to their command. Unknown words and
 * unknown command actions throw ArgumentException.
 */
using System;
using System.Globalization;
using System.Net;
using Evlemex.VsOnline.Core.Model;

namespace Evlemex.VsOnline.TfsGet
{
    /// <summary>
    /// Turns the command line into TfsParameters. A command sets its flag; its argument object is
    /// made only when its operands follow, so TfsManager reports the missing ones. Switches may
    /// stand anywhere in the line.
    /// </summary>
    public class TfsParamParser
    {
        /// <summary>
        /// Errors surface as exceptions: ArgumentException from the switch or Enum.Parse, and
        /// FormatException from ParseDate.
        /// </summary>
        public TfsParameters Parse(string[] args)
        {
            TfsParameters tfsParameters = new TfsParameters();
            string format = null;
            string version = null;
            string workspace = null;

            for (int i = 0; i < args.Length; i++)
            {
                int colon = args[i].IndexOf(':');
                string name = (colon < 0 ? args[i] : args[i].Substring(0, colon)).ToLower();
                string value = colon < 0 ? null : args[i].Substring(colon + 1);

                switch (name)
                {
                    case "workspaces":
                        tfsParameters.IsWorkspaces = true;
                        tfsParameters.Workspaces = new WorkspacesParameters();
                        break;
                    case "workspace":
                        // The action is the next word even though it starts with a dash, which is
                        // how -new and -delete are read. With no next word it is null and the else
                        // branch throws.
                        string action = i + 1 < args.Length ? args[++i].ToLower() : null;
                        // "ws1;bob" gives name ws1 and owner bob. "ws1" alone leaves the owner
                        // null, and no operand leaves nameOwner null.
                        string[] nameOwner = Operand(args, ref i)?.Split(';');
                        if (action == "-new")
                        {
                            tfsParameters.IsCreateWorkspace = true;
                            if (nameOwner != null)
                                tfsParameters.WorkspaceCreate = new WorkspaceCreateParameters { WorkspaceName = nameOwner[0], Owner = nameOwner.Length > 1 ? nameOwner[1] : null, Computer = Environment.MachineName };
                        }
                        else if (action == "-delete")
                        {
                            tfsParameters.IsDeleteWorkspace = true;
                            if (nameOwner != null)
                                tfsParameters.WorkspaceDelete = new WorkspaceDeleteParameters { WorkspaceName = nameOwner[0], Owner = nameOwner.Length > 1 ? nameOwner[1] : null };
                        }
                        else
                        {
                            throw new ArgumentException("Unknown workspace action: " + action);
                        }
                        break;
                    case "workfold":
                        string workfoldAction = i + 1 < args.Length ? args[++i].ToLower() : null;
                        if (workfoldAction != "-map")
                            throw new ArgumentException("Unknown workfold action: " + workfoldAction);
                        tfsParameters.IsWorkfold = true;
                        string serverPath = Operand(args, ref i);
                        // The local path is read only after a server path. In "workfold -map
                        // -workspace:ws1" the switch is no operand, both stay null, and Workfold
                        // stays null while IsWorkfold is true.
                        string localPath = serverPath != null ? Operand(args, ref i) : null;
                        if (localPath != null)
                            tfsParameters.Workfold = new WorkfoldParameters { ServerProjectPath = serverPath, TargetPath = localPath };
                        break;
                    case "get":
                        tfsParameters.IsGetLatestVersion = true;
                        string targetPath = Operand(args, ref i);
                        if (targetPath != null)
                            tfsParameters.LatestVersion = new LatestVersionParameters { TargetPath = targetPath };
                        break;
                    case "history":
                        tfsParameters.IsGetHistory = true;
                        string historyPath = Operand(args, ref i);
                        if (historyPath != null)
                            tfsParameters.History = new HistoryParameters { ServerProjectPath = historyPath };
                        break;
                    case "-server":
                        tfsParameters.ServerUrl = value;
                        break;
                    case "-login":
                        // A limit of two parts keeps later commas in the password: "bob,secret"
                        // gives bob and secret, and "bob" alone gives a null password.
                        string[] login = value.Split(new[] { ',' }, 2);
                        tfsParameters.LoginName = login[0];
                        tfsParameters.Credentials = new NetworkCredential(login[0], login.Length > 1 ? login[1] : null);
                        break;
                    case "-noprompt":
                        tfsParameters.Silent = true;
                        break;
                    case "-format":
                        format = value;
                        break;
                    case "-version":
                        version = value;
                        break;
                    case "-workspace":
                        workspace = value;
                        break;
                    // Accepted so it is not an unknown argument, but nothing is recorded.
                    case "-recursive":
                        break;
                    default:
                        throw new ArgumentException("Unknown argument: " + args[i]);
                }
            }

            // The value is matched to a WorkspaceFormatType name ignoring case, so "detailed"
            // works. A name matching none makes Enum.Parse throw.
            if (format != null && tfsParameters.Workspaces != null)
                tfsParameters.Workspaces.Format = (WorkspaceFormatType)Enum.Parse(typeof(WorkspaceFormatType), format, true);

            // With "-workspace:ws1" and "-login:bob,secret", Workspace is ws1 and Owner falls back
            // to bob.
            if (workspace != null && tfsParameters.Workfold != null)
            {
                string[] nameOwner = workspace.Split(';');
                tfsParameters.Workfold.Workspace = nameOwner[0];
                tfsParameters.Workfold.Owner = nameOwner.Length > 1 ? nameOwner[1] : tfsParameters.LoginName;
            }

            if (version != null)
            {
                // History takes a range FROM~TO; get takes a single date, which is only checked.
                string[] range = tfsParameters.IsGetHistory ? version.Split('~') : new[] { version };
                // For history, "D2026-01-15T00:00:00Z~D2026-12-31T00:00:00Z" gives VersionFrom
                // 2026-01-15 and VersionTo 2026-12-31. A single date leaves VersionTo null, and
                // parts after a second tilde are ignored.
                DateTime versionFrom = ParseDate(range[0]);
                DateTime? versionTo = range.Length > 1 ? ParseDate(range[1]) : (DateTime?)null;
                if (tfsParameters.History != null)
                {
                    tfsParameters.History.VersionFrom = versionFrom;
                    tfsParameters.History.VersionTo = versionTo;
                }
            }

            return tfsParameters;
        }

        /// <summary>
        /// The next argument when it is an operand rather than a switch; otherwise null.
        /// </summary>
        private static string Operand(string[] args, ref int i)
        {
            // Any word starting with a dash counts as a switch, so an operand cannot begin with
            // one. i advances only when the operand is taken.
            return i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[++i] : null;
        }

        /// <summary>
        /// Reads a date written Dyyyy-MM-ddTHH:mm:ssZ as UTC.
        /// </summary>
        private static DateTime ParseDate(string date)
        {
            // D, T and Z must appear literally. AssumeUniversal reads the time as UTC, and
            // AdjustToUniversal keeps the result in UTC rather than local time. For example,
            // "D2026-02-15T00:00:00Z" gives 2026-02-15 00:00 UTC, while a month of 13 throws
            // FormatException.
            return DateTime.ParseExact(date, "'D'yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }
    }
}
