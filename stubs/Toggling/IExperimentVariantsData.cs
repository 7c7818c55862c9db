// Stand-in for the Toggling library (Toggling.Experiments): only the members that SplitTesting calls.
namespace Toggling.Experiments
{
    public interface IExperimentVariantsData
    {
        string Name { get; }
        int Weight { get; }
    }
}
