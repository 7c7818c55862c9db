/*
 * xUnit tests that drive SplitTestingService through the fakes and record each raised event as
 * text in _events, so the order and group of every roll, finish and initialization can be compared
 * exactly. They pin down how a group is chosen: a forced variant beats a stored group, a stored
 * group beats a roll, and a roll uses provider weights when given and the test's own defaults
 * otherwise. They also pin down the required call order and which service the static SplitTests
 * facade answers through.
 */
using System;
using System.Collections.Generic;
using SplitTesting.Tests;
using Xunit;

namespace SplitTesting.UnitTests
{
    public class SplitTestingServiceTests
    {
        private readonly FakeStorage _storage = new FakeStorage();
        private readonly FakeProvider _provider = new FakeProvider();
        private readonly FakeRandom _random = new FakeRandom();
        private readonly List<string> _events = new List<string>();

        private SplitTestingService CreateService()
        {
            var service = new SplitTestingService(_storage, _provider, _random);
            service.SplitTestRolledFirstTime += test => _events.Add($"rolled {test.Identifier} {test.CurrentGroup}");
            service.SplitTestFinished += test => _events.Add($"finished {test.Identifier} {test.CurrentGroup}");
            service.SplitTestInitialized += test => _events.Add($"initialized {test.Identifier} {test.CurrentGroup}");
            return service;
        }

        /// <summary>
        /// Covers the usual sequence: create the service, add one test, then Initialize.
        /// </summary>
        private SplitTestingService Initialized<T>() where T : class, ISplitTest, new()
        {
            var service = CreateService();
            service.AddSplitTest<T>();
            service.Initialize();
            return service;
        }

        [Fact]
        public void InitializeRollsWithEqualWeightsSavesAndReportsEachTest()
        {
            // Two equal-weight groups make the draw range 0..1, and a roll of 1 lands on the group
            // the asserts show is Disabled.
            _random.Value = 1;
            var service = CreateService();
            service.AddSplitTest<OnboardingSplitTest>();
            service.AddSplitTest<GiraffeTimerSplitTest>();

            service.Initialize();

            // The provider is asked for each added test's Identifier in the order added, and each
            // test's rolled event comes before its initialized event.
            Assert.Equal(new[] { "Onboarding", "GiraffeTimer" }, _provider.AskedFor);
            Assert.Equal(2, _random.MaxExclusive);
            Assert.Same(OnboardingSplitTest.Groups.Disabled, service.GetSplitTest<OnboardingSplitTest>().CurrentGroup);
            Assert.Equal(new[]
            {
                "rolled Onboarding Disabled", "initialized Onboarding Disabled",
                "rolled GiraffeTimer Disabled", "initialized GiraffeTimer Disabled"
            }, _events);
            Assert.Equal("Disabled", _storage["onboarding"]);
            Assert.Equal("Disabled", _storage["giraffeTimer"]);
        }

        [Fact]
        public void ForcedVariantWinsOverStoredGroupAndIsReportedFinished()
        {
            // The stored Enabled is overridden by the forced Disabled, which is reported as
            // finished rather than rolled and is written back to storage.
            _storage["onboarding"] = "Enabled";
            _provider.Add(new Distribution { Name = "Onboarding", ForcedVariantName = "Disabled" });

            Initialized<OnboardingSplitTest>();

            Assert.Equal(new[] { "finished Onboarding Disabled", "initialized Onboarding Disabled" }, _events);
            Assert.Equal("Disabled", _storage["onboarding"]);
        }

        [Fact]
        public void StoredGroupIsRestoredWithoutRollingWhenForcedVariantIsUnknown()
        {
            // A forced name that matches no group is ignored, and the stored group returns with
            // only an initialized event.
            _storage["onboarding"] = "Disabled";
            _provider.Add(new Distribution { Name = "Onboarding", ForcedVariantName = "Gone" });

            Initialized<OnboardingSplitTest>();

            Assert.Equal(new[] { "initialized Onboarding Disabled" }, _events);
        }

        [Fact]
        public void ProviderWeightsDecideTheGroupAndUnknownVariantsAreIgnored()
        {
            // Only Disabled's weight of 5 counts, because Unknown matches no group. The draw range
            // is therefore 0..4, and the default Value of 0 lands on Disabled.
            _provider.Add(new Distribution
            {
                Name = "Onboarding",
                VariantModels = new[]
                {
                    new Variant { Name = "Disabled", Weight = 5 },
                    new Variant { Name = "Unknown", Weight = 100 }
                }
            });

            var service = Initialized<OnboardingSplitTest>();

            Assert.Equal(5, _random.MaxExclusive);
            Assert.Same(OnboardingSplitTest.Groups.Disabled, service.GetSplitTest<OnboardingSplitTest>().CurrentGroup);
        }

        [Theory]
        [InlineData(0, "Enabled")]
        [InlineData(1, "Disabled")]
        public void DefaultDistributionIsUsedWhenProviderHasNoWeights(int roll, string expectedGroup)
        {
            // With no provider distribution the test's own defaults total 10, and roll 0 gives
            // Enabled while roll 1 gives Disabled. The identifier NewFormatOfferwall differs from
            // the class name.
            _random.Value = roll;

            var service = Initialized<NewPopularFormatsOfferwallSplitTest>();

            Assert.Equal(10, _random.MaxExclusive);
            Assert.Equal(expectedGroup, service.GetSplitTest<NewPopularFormatsOfferwallSplitTest>().CurrentGroup.GroupName);
            Assert.Equal(new[] { $"rolled NewFormatOfferwall {expectedGroup}", $"initialized NewFormatOfferwall {expectedGroup}" }, _events);
        }

        [Fact]
        public void AddSplitTestRefusesTestsWithoutProperGroupsAndAnyAddOrInitializeAfterInitialize()
        {
            var service = CreateService();

            // Assert.Throws matches the exact type, so these expect a plain Exception. One case
            // lacks a nested Groups class, and the other has an Enabled field whose group is named
            // On.
            Assert.Throws<Exception>(() => service.AddSplitTest<NoGroupsSplitTest>());
            Assert.Throws<Exception>(() => service.AddSplitTest<MisnamedGroupSplitTest>());

            // Once Initialize has run, both a further add and a second Initialize throw
            // InvalidOperationException.
            service.Initialize();
            Assert.Throws<InvalidOperationException>(() => service.AddSplitTest<OnboardingSplitTest>());
            Assert.Throws<InvalidOperationException>(() => service.Initialize());
        }

        [Fact]
        public void InitializeRefusesUndeclaredGroupsAndBadCharacters()
        {
            AssertInitializeRefuses<UndeclaredGroupSplitTest>();
            AssertInitializeRefuses<BadIdentifierSplitTest>();
            AssertInitializeRefuses<BadStorageKeySplitTest>();
            AssertInitializeRefuses<BadPaymentParametersIdentifierSplitTest>();
        }

        /// <summary>
        /// These types pass AddSplitTest and are expected to fail only when Initialize runs.
        /// </summary>
        private void AssertInitializeRefuses<T>() where T : class, ISplitTest, new()
        {
            var service = CreateService();
            service.AddSplitTest<T>();
            Assert.Throws<Exception>(() => service.Initialize());
        }

        [Fact]
        public void GetSplitTestAndWasAddedRefuseBeforeInitialize()
        {
            var service = CreateService();
            service.AddSplitTest<OnboardingSplitTest>();

            // Both queries throw before Initialize; afterwards WasAdded answers by type.
            Assert.Throws<InvalidOperationException>(() => service.GetSplitTest<OnboardingSplitTest>());
            Assert.Throws<InvalidOperationException>(() => service.WasAdded<OnboardingSplitTest>());

            service.Initialize();
            Assert.True(service.WasAdded<OnboardingSplitTest>());
            Assert.False(service.WasAdded<GiraffeTimerSplitTest>());
        }

        [Fact]
        public void SplitTestsAnswerThroughTheFirstServiceUntilCleared()
        {
            // The first service rolls 0 into Enabled. Clearing storage makes the second one roll
            // again, and Value 1 gives it Disabled.
            var first = Initialized<OnboardingSplitTest>();
            _storage.Clear();
            _random.Value = 1;
            var second = Initialized<OnboardingSplitTest>();

            // The second InitWith leaves the first service in place, so answers come from it until
            // Clear.
            SplitTests.InitWith(first);
            SplitTests.InitWith(second);
            Assert.Same(OnboardingSplitTest.Groups.Enabled, SplitTests.GetSplitTestGroupFor<OnboardingSplitTest>());
            Assert.True(SplitTests.WasAdded<OnboardingSplitTest>());

            SplitTests.Clear();
            SplitTests.InitWith(second);
            Assert.Same(OnboardingSplitTest.Groups.Disabled, SplitTests.GetSplitTestGroupFor<OnboardingSplitTest>());
            // Cleared again so the static facade holds no service for the other tests.
            SplitTests.Clear();
        }
    }
}
