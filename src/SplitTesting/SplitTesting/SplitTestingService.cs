/*
 * Assigns each registered split test a group and persists it. AddSplitTest queues test types after
 * checking their nested Groups class by reflection. Initialize then creates one instance per type,
 * validates it, and fetches remote distributions for all identifiers in one call. It resolves each
 * test's group in this order: forced remote variant, stored group, weighted roll. The chosen name
 * is saved under the test's StorageKey, and events report first rolls, forced finishes and every
 * initialization. Registration is allowed only before Initialize, and lookups only after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SplitTesting.Extensions;
using Toggling.Experiments;

namespace SplitTesting
{
    public class SplitTestingService : ISplitTestingService
    {
        private readonly IVariantStorage _storage;
        private readonly IRemoteExperimentsProvider<IExperimentVariantsData> _distributionService;
        private readonly IRandom _random;

        /// <summary>
        /// Types queued by AddSplitTest; Initialize instantiates them in registration order.
        /// </summary>
        private readonly List<Type> _splitTestTypes = new List<Type>();
        /// <summary>
        /// Live instances, filled by Initialize and searched by type in GetSplitTest and WasAdded.
        /// </summary>
        private readonly List<ISplitTest> _splitTests = new List<ISplitTest>();
        /// <summary>
        /// Set only after every test has been initialized, so an exception inside Initialize leaves
        /// it false.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException.
        /// </summary>
        public SplitTestingService(IVariantStorage storage
                                   , IRemoteExperimentsProvider<IExperimentVariantsData> distributionService
                                   , IRandom random)
        {
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _distributionService = distributionService ?? throw new ArgumentNullException(nameof(distributionService));
            _random = random ?? throw new ArgumentNullException(nameof(random));
        }

        public event Action<ISplitTest> SplitTestRolledFirstTime;

        public event Action<ISplitTest> SplitTestFinished;

        public event Action<ISplitTest> SplitTestInitialized;

        /// <summary>
        /// Only the type's Groups declaration is checked here; instance-level checks wait until
        /// Initialize creates the object.
        /// </summary>
        public void AddSplitTest<T>() where T : class, ISplitTest, new()
        {
            if (_isInitialized) throw new InvalidOperationException("Tests should be added before initialization");

            CheckIfGroupsDeclaredForType(typeof(T));
            _splitTestTypes.Add(typeof(T));
        }

        /// <summary>
        /// Requires a public nested type named Groups whose public static fields each hold a
        /// SplitTestGroup named exactly like the field, e.g. field Enabled must hold a group whose
        /// GroupName is "Enabled". A null field value fails the type test and throws; a Groups
        /// class with no fields passes.
        /// </summary>
        private void CheckIfGroupsDeclaredForType(Type test)
        {
            var groups = test.GetNestedType("Groups");
            if (groups == null) throw new Exception($"Test {test.Name} doesn't contain Groups nested type");

            var fields = groups.GetFields(BindingFlags.Static | BindingFlags.Public);
            foreach (var field in fields)
            {
                if (!(field.GetValue(null) is SplitTestGroup group))
                    throw new Exception($"{test.Name} Groups field {field.Name} is not {nameof(SplitTestGroup)}");
                
                if (field.Name != group.GroupName)
                    throw new Exception($"{test.Name} Groups field's name {field.Name} is not equal to GroupName property of {nameof(SplitTestGroup)} class");
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no test of type T was registered; WasAdded
        /// can check that beforehand.
        /// </summary>
        public T GetSplitTest<T>() where T : class, ISplitTest, new()
        {
            EnsureInitialized();
            return _splitTests.OfType<T>().First();
        }

        public bool WasAdded<T>() where T : class, ISplitTest, new()
        {
            EnsureInitialized();
            return _splitTests.OfType<T>().Any();
        }

        /// <summary>
        /// Runs once. Each instance is validated before it is added, so a failing check throws
        /// before remote distributions are requested.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized) throw new InvalidOperationException("Already initialized");

            foreach (var splitTestType in _splitTestTypes)
            {
                var splitTest = (ISplitTest)Activator.CreateInstance(splitTestType);
                CheckIfAllDeclaredGroupsExistInTestGroupsProperty(splitTest);
                CheckIfIdentifiersContainOnlyProperChars(splitTest);
                _splitTests.Add(splitTest);
            }

            // One remote call covers all identifiers; ToArray materializes the result so every
            // test's lookup reuses it rather than enumerating the provider's sequence again.
            IExperimentDistributionData<IExperimentVariantsData>[] distributions = _distributionService
                .GetDistributions(_splitTests.Select(t => t.Identifier).ToArray()).ToArray();

            foreach (var splitTest in _splitTests)
            {
                InitializeSplitTest(distributions, splitTest);
            }

            _isInitialized = true;
        }

        private void EnsureInitialized()
        {
            if (!_isInitialized)
                throw new InvalidOperationException("SplitTestingService is not initialized");
        }

        /// <summary>
        /// StorageKey and PaymentParametersIdentifier are checked as well as Identifier, and
        /// uppercase passes because the character test ignores case.
        /// </summary>
        private void CheckIfIdentifiersContainOnlyProperChars(ISplitTest test)
        {
            if (!test.Identifier.ContainsOnlyAllowedCharacters()) ThrowBadCharacter(nameof(test.Identifier), test.Identifier);
            if (!test.StorageKey.ContainsOnlyAllowedCharacters()) ThrowBadCharacter(nameof(test.StorageKey), test.StorageKey);
            if (!test.PaymentParametersIdentifier.ContainsOnlyAllowedCharacters()) ThrowBadCharacter(nameof(test.PaymentParametersIdentifier), test.PaymentParametersIdentifier);
        }

        /// <summary>
        /// Groups is known to exist because AddSplitTest verified it. Contains falls back to
        /// SplitTestGroup.Equals, so each field's own instance must appear in TestGroups; another
        /// instance with the same name does not count.
        /// </summary>
        private void CheckIfAllDeclaredGroupsExistInTestGroupsProperty(ISplitTest splitTest)
        {
            var groups = splitTest.GetType().GetNestedType("Groups");
            var fields = groups.GetFields(BindingFlags.Static | BindingFlags.Public);
            if (fields.All(info => splitTest.TestGroups.Contains(info.GetValue(null))) == false)
                throw new Exception($"{splitTest.GetType().Name} TestGroups doesn't contain all declared groups");

        }

        /// <summary>
        /// A valid forced remote variant wins and raises SplitTestFinished. Otherwise a previously
        /// saved group name is reused. Only when nothing is stored is a group rolled, which raises
        /// SplitTestRolledFirstTime. The result is always saved, so a forced group replaces the
        /// stored one.
        /// </summary>
        private void InitializeSplitTest(IExperimentDistributionData<IExperimentVariantsData>[] distributions
                                         , ISplitTest splitTest)
        {
            var needToReportSplitFinished = false;
            bool isFirstInitialization = false;

            SplitTestGroup splitTestGroup;
            if (TryGetForcedGroup(splitTest, distributions, out var forcedGroup))
            {
                splitTestGroup = forcedGroup;
                needToReportSplitFinished = true;
            }
            else
            {
                if (_storage.ValueExists(splitTest.StorageKey))
                {
                    // Looks the stored name up among the test's groups; a name matching none
                    // yields null.
                    splitTestGroup = splitTest.TestGroups.FirstOrDefault(x =>
                        x.GroupName == _storage.Load(splitTest.StorageKey));
                }
                else
                {
                    //before rolling the groups we know that it's not a forced group and that test didn't start yet, so rolling is required
                    var distributionFor = GetDistributionFor(splitTest, distributions);
                    // An empty result, including no remote entry for this identifier, falls back
                    // to the test's default weights.
                    if (!distributionFor.Any())
                        distributionFor = GetDefaultDistribution(splitTest);

                    splitTestGroup = GetRandomGroup(splitTest, new EngagedCroupier<SplitTestGroup>(distributionFor, _random));
                    isFirstInitialization = true;
                }
            }

            // Guards every path: the group must be one of this test's TestGroups instances,
            // compared by reference.
            if (!splitTest.TestGroups.Contains(splitTestGroup))
                throw new Exception(
                    $"Attempt to initialize test {splitTest.GetType().Name} with group {splitTestGroup.GroupName} wich doesn't exist in TestGroups array");

            splitTest.Init(splitTestGroup);

            // The two flags never both hold: a forced group sets only the finished flag, and a
            // roll sets only the first-time flag.
            if (isFirstInitialization)
                SplitTestRolledFirstTime?.Invoke(splitTest);

            if (needToReportSplitFinished)
                SplitTestFinished?.Invoke(splitTest);

            // Reads CurrentGroup, so it must come after Init has assigned the group.
            _storage.Save(splitTest.StorageKey, splitTest.CurrentGroup.GroupName);

            // Raised for every test on each Initialize, after the group has been saved.
            SplitTestInitialized?.Invoke(splitTest);
        }

        /// <summary>
        /// A test implementing IDefaultDistribution supplies its own weights; otherwise every group
        /// gets weight 1, e.g. Enabled and Disabled become {Enabled: 1, Disabled: 1}.
        /// </summary>
        private static IDictionary<SplitTestGroup, int> GetDefaultDistribution(ISplitTest splitTest)
        {
            if (splitTest is IDefaultDistribution defaultDistributionTest)
            {
                return defaultDistributionTest.DefaultDistribution;
            }

            return splitTest.TestGroups.ToDictionary(group => group, group => 1);
        }

        /// <summary>
        /// Matches the remote entry whose Name equals Identifier. A blank forced name, or one
        /// naming no group of this test, returns false. For example, ForcedVariantName "Disabled"
        /// yields Groups.Disabled, while "Beta" falls through to the stored or rolled group.
        /// </summary>
        private bool TryGetForcedGroup(ISplitTest splitTest, IEnumerable<IExperimentDistributionData<IExperimentVariantsData>> distributions, out SplitTestGroup splitTestGroup)
        {
            splitTestGroup = null;
            var distribution = distributions.FirstOrDefault(x => x.Name == splitTest.Identifier);

            if (!string.IsNullOrWhiteSpace(distribution?.ForcedVariantName) 
                && splitTest.TestGroups.Any(x => x.GroupName == distribution?.ForcedVariantName))
            {
                splitTestGroup = splitTest.TestGroups.First(x => x.GroupName == distribution?.ForcedVariantName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds weights keyed by the test's own group instances. Variants whose name matches no
        /// group are dropped, e.g. Enabled 30, Disabled 70 and Other 5 become {Enabled: 30,
        /// Disabled: 70}. A missing entry or null VariantModels gives an empty dictionary, and two
        /// variants with the same name make Add throw.
        /// </summary>
        private IDictionary<SplitTestGroup, int> GetDistributionFor(ISplitTest splitTest, IEnumerable<IExperimentDistributionData<IExperimentVariantsData>> distributions)
        {
            var distribution = distributions.FirstOrDefault(x => x.Name == splitTest.Identifier);

            var distributionFor = new Dictionary<SplitTestGroup, int>();

            if (!string.IsNullOrWhiteSpace(distribution?.ForcedVariantName) 
                && splitTest.TestGroups.Any(x => x.GroupName == distribution?.ForcedVariantName))
            {
                var forcedGroup = splitTest.TestGroups.First(x => x.GroupName == distribution?.ForcedVariantName);
                distributionFor.Add(forcedGroup, 100);
            }
            else
            {
                if (distribution?.VariantModels != null)
                {
                    foreach (var variantModel in distribution.VariantModels)
                    {
                        if (splitTest.TestGroups.Any(x => x.GroupName == variantModel.Name))
                        {
                            distributionFor.Add(splitTest.TestGroups.First(x => x.GroupName == variantModel.Name), variantModel.Weight);
                        }
                    }
                }
            }

            return distributionFor;
        }

        /// <summary>
        /// Passes the full group list to the croupier, which was built with the weight table and
        /// the service's random source.
        /// </summary>
        private SplitTestGroup GetRandomGroup(ISplitTest splitTest, ICroupier<SplitTestGroup> croupier)
            => croupier.RollTheDice(splitTest.TestGroups.ToList());

        /// <summary>
        /// Always throws, so callers need no return path after it.
        /// </summary>
        private static void ThrowBadCharacter(string propertyName, string value)
        {
            throw new Exception($"Test {propertyName} {value} contains bad characters, book a discussion please");
        }
    }
}
