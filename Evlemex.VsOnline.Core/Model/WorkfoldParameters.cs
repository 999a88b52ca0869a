/*
 * Holds four settable strings with no defaults or checks, so any left unset stays null.
 */
namespace Evlemex.VsOnline.Core.Model
{
    public class WorkfoldParameters 
    {
        public string ServerProjectPath { get; set; }
        public string TargetPath { get; set; }
        public string Workspace { get; set; }
        public string Owner { get; set; }
    }
}
