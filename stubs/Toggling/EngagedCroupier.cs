// Stand-in for the Toggling library (Toggling.Experiments): only the members that SplitTesting calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Toggling.Experiments
{
    /// <summary>Draws one of the items, each with a chance of its weight over the sum of the items' weights; an item with no weight weighs 0.</summary>
    public class EngagedCroupier<T> : ICroupier<T>
    {
        private readonly IDictionary<T, int> _weights;
        private readonly IRandom _random;

        public EngagedCroupier(IDictionary<T, int> weights, IRandom random)
        {
            _weights = weights ?? throw new ArgumentNullException(nameof(weights));
            _random = random ?? throw new ArgumentNullException(nameof(random));
        }

        public T RollTheDice(List<T> items)
        {
            var total = items.Sum(WeightOf);
            if (total <= 0) throw new InvalidOperationException("No item has a weight to be drawn with");

            var roll = _random.Range(0, total);
            foreach (var item in items)
            {
                roll -= WeightOf(item);
                if (roll < 0) return item;
            }

            throw new InvalidOperationException($"Random value is outside 0..{total - 1}");
        }

        private int WeightOf(T item) => _weights.TryGetValue(item, out var weight) ? weight : 0;
    }
}
