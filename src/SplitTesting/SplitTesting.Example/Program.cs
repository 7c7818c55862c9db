/*
 * Command-line demo that wires SplitTestingService to a JSON distributions file, a JSON groups
 * file and System.Random, registers ten split tests, initializes them and prints each test's
 * group. The handlers are attached before Initialize so that rolls, finishes and initializations
 * happening during it get printed. All AddSplitTest calls come before Initialize, which rejects
 * later adds. SplitTests.InitWith follows Initialize so the PrintGroup calls can answer through
 * the static SplitTests.
 */
using System;
using SplitTesting.Tests;

namespace SplitTesting.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The first argument is the distributions file and the second is the groups file. Any
            // other argument count prints usage and exits with code 1.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: SplitTesting.Example <distributions.json> <groups.json>");
                return 1;
            }

            var service = new SplitTestingService(new JsonFileVariantStorage(args[1])
                                                  , new JsonFileExperimentsProvider(args[0])
                                                  , new SystemRandom());
            service.SplitTestRolledFirstTime += test => PrintEvent("rolled first time", test);
            service.SplitTestFinished += test => PrintEvent("finished", test);
            service.SplitTestInitialized += test => PrintEvent("initialized", test);

            service.AddSplitTest<AdvancedCrossSaleSplitTest>();
            service.AddSplitTest<CharityPopupOnRemoveBrandingSplitTest>();
            service.AddSplitTest<GiraffeTimerSplitTest>();
            service.AddSplitTest<MegaPackButtonTimerSplitTest>();
            service.AddSplitTest<NewMegaPackOfferSplitTest>();
            service.AddSplitTest<NewPopularFormatsOfferwallSplitTest>();
            service.AddSplitTest<OnboardingSplitTest>();
            service.AddSplitTest<PreselectedCrossSellItemsSplitTest>();
            service.AddSplitTest<SuperSpeedOneClickSplitTest>();
            service.AddSplitTest<WeekAdvancedSubscriptionSplitTest>();
            service.Initialize();
            SplitTests.InitWith(service);

            // The blank line separates the event lines printed during Initialize from the final
            // list of groups per test.
            Console.WriteLine();
            PrintGroup<AdvancedCrossSaleSplitTest>();
            PrintGroup<CharityPopupOnRemoveBrandingSplitTest>();
            PrintGroup<GiraffeTimerSplitTest>();
            PrintGroup<MegaPackButtonTimerSplitTest>();
            PrintGroup<NewMegaPackOfferSplitTest>();
            PrintGroup<NewPopularFormatsOfferwallSplitTest>();
            PrintGroup<OnboardingSplitTest>();
            PrintGroup<PreselectedCrossSellItemsSplitTest>();
            PrintGroup<SuperSpeedOneClickSplitTest>();
            PrintGroup<WeekAdvancedSubscriptionSplitTest>();
            return 0;
        }

        private static void PrintEvent(string name, ISplitTest test)
            => Console.WriteLine($"{name}: {test.Identifier} = {test.CurrentGroup}");

        private static void PrintGroup<T>() where T : class, ISplitTest, new()
            => Console.WriteLine($"{typeof(T).Name}: {SplitTests.GetSplitTestGroupFor<T>()}");
    }
}
