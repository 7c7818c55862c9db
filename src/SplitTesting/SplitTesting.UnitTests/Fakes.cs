/*
 * In-memory test doubles for the service's collaborators, plus split-test types shaped to trip its
 * checks. Tests fill FakeStorage and FakeProvider directly, since they are a dictionary and a
 * list. FakeProvider records the names it was asked for, and FakeRandom returns a preset Value
 * while recording the upper bound it was given.
 */
using System.Collections.Generic;
using Toggling.Experiments;

namespace SplitTesting.UnitTests
{
    public class FakeStorage : Dictionary<string, string>, IVariantStorage
    {
        public bool ValueExists(string key) => ContainsKey(key);
        public string Load(string key) => this[key];
        public void Save(string key, string value) => this[key] = value;
    }

    public class Variant : IExperimentVariantsData
    {
        public string Name { get; set; }
        public int Weight { get; set; }
    }

    public class Distribution : IExperimentDistributionData<IExperimentVariantsData>
    {
        public string Name { get; set; }
        public string ForcedVariantName { get; set; }
        public IEnumerable<IExperimentVariantsData> VariantModels { get; set; }
    }

    public class FakeProvider : List<Distribution>, IRemoteExperimentsProvider<IExperimentVariantsData>
    {
        public string[] AskedFor { get; private set; }

        public IEnumerable<IExperimentDistributionData<IExperimentVariantsData>> GetDistributions(string[] experimentNames)
        {
            // Returns the whole list without filtering by name, so a test gets every distribution
            // it added no matter which names were requested.
            AskedFor = experimentNames;
            return this;
        }
    }

    public class FakeRandom : IRandom
    {
        public int Value { get; set; }
        public int MaxExclusive { get; private set; }

        public int Range(int minInclusive, int maxExclusive)
        {
            // Tests compare this with the expected total weight; for example, two equal-weight
            // groups give 2.
            MaxExclusive = maxExclusive;
            return Value;
        }
    }

    /// <summary>
    /// Base for the faulty tests below. Each subclass omits or misdeclares a nested Groups class,
    /// or overrides one identifier with a disallowed character, and the tests expect AddSplitTest
    /// or Initialize to throw. TestGroups is always empty here.
    /// </summary>
    public abstract class FakeSplitTest : ISplitTest
    {
        public SplitTestGroup CurrentGroup { get; private set; }
        public void Init(SplitTestGroup currentGroup) => CurrentGroup = currentGroup;
        public virtual string Identifier => "Fake";
        public virtual string StorageKey => "fake";
        public virtual string PaymentParametersIdentifier => "Fake";
        public IEnumerable<SplitTestGroup> TestGroups => new SplitTestGroup[0];
    }

    public class NoGroupsSplitTest : FakeSplitTest { }

    public class MisnamedGroupSplitTest : FakeSplitTest
    {
        public class Groups { public static SplitTestGroup Enabled = new SplitTestGroup("On"); }
    }

    public class UndeclaredGroupSplitTest : FakeSplitTest
    {
        public class Groups { public static SplitTestGroup Enabled = new SplitTestGroup("Enabled"); }
    }

    public class BadIdentifierSplitTest : FakeSplitTest
    {
        public override string Identifier => "Bad-Id";
        public class Groups { }
    }

    public class BadStorageKeySplitTest : FakeSplitTest
    {
        public override string StorageKey => "bad key";
        public class Groups { }
    }

    public class BadPaymentParametersIdentifierSplitTest : FakeSplitTest
    {
        public override string PaymentParametersIdentifier => "Bad.Payment";
        public class Groups { }
    }
}
