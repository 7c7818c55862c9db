// Stand-in for the Toggling library (Toggling.Experiments): only the members that SplitTesting calls.
using System.Collections.Generic;

namespace Toggling.Experiments
{
    public interface ICroupier<T>
    {
        T RollTheDice(List<T> items);
    }
}
