// Stand-in for the Toggling library (Toggling.Experiments): only the members that SplitTesting calls.
namespace Toggling.Experiments
{
    public interface IRandom
    {
        /// <summary>A whole number from minInclusive up to, not including, maxExclusive.</summary>
        int Range(int minInclusive, int maxExclusive);
    }
}
