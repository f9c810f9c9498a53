/*
 * Holds one settable integer, iComputing, for unfolding computation notifications.
 */
namespace ZenriVo
{
    public class UnfoldingComputingEventArgs
    {
        public int iComputing { get; set; }
    }
}
