using System;

namespace Evlemex.VsOnline.Core.Model
{
    /// <summary>
    /// Options for the history of ServerProjectPath; unset dates stay null.
    /// </summary>
    public class HistoryParameters
    {
        public string ServerProjectPath { get; set; }
        public DateTime? VersionFrom { get; set; }
        public DateTime? VersionTo { get; set; }
    }
}
