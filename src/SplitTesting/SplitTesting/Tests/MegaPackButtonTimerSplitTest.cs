/*
 * Declares a two-group test with Identifier MegaPackButtonTimer and groups Enabled and Disabled.
 * Field names in Groups equal their GroupName values, and TestGroups holds those same instances,
 * as the service's reflection and reference checks require; Init stores the result.
 */
using System.Collections.Generic;

namespace SplitTesting.Tests
{
    public class MegaPackButtonTimerSplitTest : ISplitTest
    {
        public SplitTestGroup CurrentGroup { get; private set; }

        public void Init(SplitTestGroup currentGroup)
        {
            CurrentGroup = currentGroup;
        }

        public string Identifier { get; } = "MegaPackButtonTimer";
        public string StorageKey { get; } = "megaPackButtonTimer";
        public string PaymentParametersIdentifier { get; } = "MegaPackButtonTimer";
        public IEnumerable<SplitTestGroup> TestGroups { get; } = new[] { Groups.Enabled, Groups.Disabled };

        public class Groups
        {
            public static SplitTestGroup Enabled = new SplitTestGroup("Enabled");
            public static SplitTestGroup Disabled = new SplitTestGroup("Disabled");
        }
    }
}
