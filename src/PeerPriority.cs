/*
 * Two-value priority paired with an int level; Lowest is 0 and Highest is 1.
 */
namespace VLabResource
{
    public enum PeerPriority
    {
        Lowest,
        Highest,
    }
}
