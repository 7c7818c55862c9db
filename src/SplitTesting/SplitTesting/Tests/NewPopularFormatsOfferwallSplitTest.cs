/*
 * Declares a two-group test with Identifier NewFormatOfferwall and groups Enabled and Disabled
 * that supplies its own default weights. The Groups fields match their GroupName and are the same
 * instances used in TestGroups and DefaultDistribution.
 */
using System.Collections.Generic;

namespace SplitTesting.Tests
{
    public class NewPopularFormatsOfferwallSplitTest : ISplitTest, IDefaultDistribution
    {
        public SplitTestGroup CurrentGroup { get; private set; }

        public void Init(SplitTestGroup currentGroup)
        {
            CurrentGroup = currentGroup;
        }

        public string Identifier { get; } = "NewFormatOfferwall";
        public string StorageKey { get; } = "newFormatOfferwall";
        public string PaymentParametersIdentifier { get; } = "NewFormatOfferwall";

        public IEnumerable<SplitTestGroup> TestGroups { get; } = new[]
        {
            Groups.Enabled, 
            Groups.Disabled
        };

        /// <summary>
        /// Used only when no group is forced or stored and remote data yields no matching variants;
        /// weights Enabled 1 against Disabled 9.
        /// </summary>
        public Dictionary<SplitTestGroup, int> DefaultDistribution { get; } = new Dictionary<SplitTestGroup, int>
        {
            { Groups.Enabled, 1 },
            { Groups.Disabled, 9 }
        };

        public class Groups
        {
            public static SplitTestGroup Enabled = new SplitTestGroup("Enabled");
            public static SplitTestGroup Disabled = new SplitTestGroup("Disabled");
        }
    }
}
