/*
 * Holds one settable integer, iComputing, carried with progress-bar notifications.
 */
namespace ZenriVo
{
    public class ProgressBarEventArgs
    {
        public int iComputing { get; set; }
    }
}
