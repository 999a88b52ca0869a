// Stand-in for the Team Foundation client and server (see README.md): the "server" is a folder on
// this machine, named by a file URL.
using System;
using System.IO;
using System.Net;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>
    /// A connection to the server folder at the collection URL. There is no sign-in service here,
    /// so the credentials are not checked.
    /// </summary>
    public class TfsTeamProjectCollection : IDisposable
    {
        private readonly Uri uri;

        public TfsTeamProjectCollection(Uri uri, ICredentials credentials)
        {
            this.uri = uri;
        }

        public bool HasAuthenticated { get; private set; }

        public void Authenticate()
        {
            if (!uri.IsFile || !Directory.Exists(uri.LocalPath))
            {
                throw new DirectoryNotFoundException("No server folder at " + uri);
            }

            HasAuthenticated = true;
        }

        public T GetService<T>() where T : class
        {
            return new VersionControlServer(uri.LocalPath) as T;
        }

        public void Dispose()
        {
        }
    }
}
