/*
 * Runs a command-line client for Team Foundation version control. It parses the arguments into
 * TfsParameters, fills in a missing server URL where it can, and then runs every requested
 * operation in a fixed order: list workspaces, delete, create, map and download, get latest, and
 * history. The shared TfsManager reports non-fatal errors through an event, which is written to
 * standard error. Any thrown exception prints its message and the help text, then ends the process
 * with exit code 1.
 */
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.VersionControl.Client;
using Evlemex.VsOnline.TfsGet.Properties;
using Evlemex.VsOnline.Core.Services;
using Evlemex.VsOnline.Core.Model;

namespace Evlemex.VsOnline.TfsGet
{
    class Program
    {
        static void Main(string[] args)
        {
            // Help is checked only in the first argument, ignoring case, and it returns before the
            // manager or parser is created.
            if (args.Length > 0 && args[0].ToLower() == "-h")
            {
                DisplayHelp();
                return;
            }

            TfsManager tfsManager = new TfsManager();
            // The handler is attached before any operation runs, so non-fatal errors raised during
            // the calls below reach standard error.
            tfsManager.OnNonFatalError += OnNonFatalError;

            TfsParamParser paramParser = new TfsParamParser();
            try
            {
                TfsParameters tfsParameters = paramParser.Parse(args);
                // This must follow Parse and come before every operation, because it may write
                // ServerUrl back into the parameters they use.
                VerifyServerUrl(tfsParameters);

                //--get available workspace within the specified team collection:
                if (tfsParameters.IsWorkspaces)
                {
                    string msg = tfsManager.GetWorkspaces(tfsParameters);
                    Console.Write(msg);
                }

                // Each flag is tested on its own, so if the parser sets several of them, they all
                // run in this order within one call.
                if (tfsParameters.IsDeleteWorkspace)
                {
                    string msg = tfsManager.DeleteWorkspace(tfsParameters);
                    Console.Write(msg);
                }

                //--create new workspace within the specified team collection:
                if (tfsParameters.IsCreateWorkspace)
                {
                    string msg = tfsManager.CreateWorkspace(tfsParameters);
                    Console.Write(msg);
                }

                if (tfsParameters.IsWorkfold)
                {
                    //--create new workfold:
                    string msg = tfsManager.MapWorkspace(tfsParameters);
                    Console.Write(msg);

                    // Mapping and the first download happen together, so a workfold request also
                    // fetches the files.
                    tfsManager.DownloadLatestFiles(tfsParameters);
                }

                if (tfsParameters.IsGetLatestVersion)
                {
                    Console.WriteLine("Get latest starting...");
                    tfsManager.GetLatestVersion(tfsParameters);
                    Console.WriteLine("Get latest done!");
                }

                if (tfsParameters.IsGetHistory)
                {
                    string msg = tfsManager.GetHistory(tfsParameters);
                    Console.WriteLine(msg);
                }
            }
            catch (Exception ex)
            {
                // Parse errors and operation failures end up here alike.
                Console.WriteLine(ex.Message);
                DisplayHelp();
                Environment.Exit(1);
            }
        }

        internal static void DisplayHelp()
        {
            string help;

            help =
                @"workspaces [-format:{brief/detailed}] -server:{collectionUrl} -login:{username,password}" + "\n\n";
            Console.WriteLine(help);

            help =
                @"workspace -new {workspaceName};{owner} [-noprompt] -server:{collectionUrl} -login:{username,password}" + "\n\n";
            Console.WriteLine(help);

            help =
                @"workfold -map {serverPath} {localPath} -workspace:{workspaceName} -server:{collectionUrl} -login:{username,password}" + "\n\n";
            Console.WriteLine(help);

            help =
                @"get {localPath} [-recursive] -version:{fromDate} [-noprompt] -login:{username,password}" + "\n\n";
            Console.WriteLine(help);

            help =
                @"history {serverPath} [-noprompt] -version:fromDate~toDate [-recursive] [-format:{brief/detailed}] -server:{collectionUrl} -login:{username,password}" + "\n\n";
            Console.WriteLine(help);

            Console.WriteLine("Accepted date format is: Dyyyy-MM-ddTHH:mm:ssZ");
        }


        internal static void VerifyServerUrl(TfsParameters tfsParameters)
        {
            string url = tfsParameters.ServerUrl;
            // The URL is filled in only when it is blank and get-latest was requested, so other
            // operations go ahead with whatever the parser gave.
            if (string.IsNullOrWhiteSpace(url) == true)
            {
                if (tfsParameters.IsGetLatestVersion == true)
                {
                    // LatestVersion is dereferenced here, so when IsGetLatestVersion is true it
                    // must be set, or the resulting exception is reported by Main.
                    url = GetSavedServerUrl(tfsParameters.LatestVersion.TargetPath);
                    tfsParameters.ServerUrl = url;
                }
            }
        }

        internal static string GetSavedServerUrl(string localMappedPath)
        {
            Dictionary<string, string> serverUrls = new Dictionary<string, string>();
            serverUrls.Add(@"C:\Users\builduser\.hudson\jobs\Evlemex MVC5 Template\workspace".ToLower(), @"https://tfs-collection.example/DefaultCollection");

            // Both the key and the input are lower-cased, so case does not matter, but the rest of
            // the path must match exactly. Any path not in the table throws KeyNotFoundException,
            // which Main reports as an error.
            return serverUrls[localMappedPath.ToLower()];
        }
        
        /// <summary>
        /// Handlers for two different kind of exceptions thrown by TFS API
        /// </summary>
        internal static void OnNonFatalError(Object sender, ExceptionEventArgs e)
        {
            // Exception is used when it is set, and otherwise the message comes from Failure.
            string exceptionMsg = e.Exception != null ? e.Exception.Message : e.Failure.Message;
            Console.Error.WriteLine("Exception: " + exceptionMsg);
            return;
        }

    }
}
