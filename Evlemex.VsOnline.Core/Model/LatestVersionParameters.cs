namespace Evlemex.VsOnline.Core.Model
{
    /// <summary>
    /// Options for getting the latest version into the mapped local folder TargetPath.
    /// </summary>
    public class LatestVersionParameters
    {
        public string TargetPath { get; set; }
    }
}
