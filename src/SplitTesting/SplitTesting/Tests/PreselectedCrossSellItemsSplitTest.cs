/*
 * Declares a test with Identifier PreselectedCrossSellItemsExperiment and two groups,
 * OnePreselected and AllPreselected. Each Groups field name equals its GroupName, and TestGroups
 * lists those same instances, so the service's reflection and reference checks pass. Init simply
 * records the assigned group.
 */
using System.Collections.Generic;

namespace SplitTesting.Tests
{
    public class PreselectedCrossSellItemsSplitTest : ISplitTest
    {
        public SplitTestGroup CurrentGroup { get; private set; }

        public void Init(SplitTestGroup currentGroup)
        {
            CurrentGroup = currentGroup;
        }

        public string Identifier { get; } = "PreselectedCrossSellItemsExperiment";
        public string StorageKey { get; } = "preselectedCrossSellItemsExperiment";
        public string PaymentParametersIdentifier { get; } = "PreselectedCrossSellItemsExperiment";
        public IEnumerable<SplitTestGroup> TestGroups { get; } 
            = new[] { Groups.OnePreselected, Groups.AllPreselected };

        public class Groups
        {
            public static SplitTestGroup OnePreselected = new SplitTestGroup("OnePreselected");
            public static SplitTestGroup AllPreselected = new SplitTestGroup("AllPreselected");
        }
    }
}
