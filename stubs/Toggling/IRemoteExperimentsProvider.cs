// Stand-in for the Toggling library (Toggling.Experiments): only the members that SplitTesting calls.
using System.Collections.Generic;

namespace Toggling.Experiments
{
    public interface IRemoteExperimentsProvider<T>
    {
        IEnumerable<IExperimentDistributionData<T>> GetDistributions(string[] experimentNames);
    }
}
