namespace Evlemex.VsOnline.Core.Model
{
    /// <summary>
    /// Workspace Format Type.
    /// </summary>
    public enum WorkspaceFormatType
    {
        /// <summary>
        /// Brief informatiom.
        /// </summary>
        Brief = 0,
        /// <summary>
        /// Detailed.
        /// </summary>
        Detailed = 1,

    }
}
