/*
 * Adapts System.Random to IRandom, so Range returns a value from minInclusive up to maxExclusive
 * minus one.
 */
using System;
using Toggling.Experiments;

namespace SplitTesting.Example
{
    public class SystemRandom : IRandom
    {
        private readonly Random _random = new Random();

        public int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
    }
}
