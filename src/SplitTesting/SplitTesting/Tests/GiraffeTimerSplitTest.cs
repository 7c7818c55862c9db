/*
 * Declares a two-group test with Identifier GiraffeTimer and groups Enabled and Disabled. The
 * Groups fields carry their own names as GroupName and are the same instances as TestGroups, which
 * the service checks by reference; Init just stores the assigned group.
 */
using System.Collections.Generic;

namespace SplitTesting.Tests
{
    public class GiraffeTimerSplitTest : ISplitTest
    {
        public SplitTestGroup CurrentGroup { get; private set; }

        public void Init(SplitTestGroup currentGroup)
        {
            CurrentGroup = currentGroup;
        }

        public string Identifier { get; } = "GiraffeTimer";
        public string StorageKey { get; } = "giraffeTimer";
        public string PaymentParametersIdentifier { get; } = "GiraffeTimer";
        public IEnumerable<SplitTestGroup> TestGroups { get; } = new[] { Groups.Enabled, Groups.Disabled };

        public class Groups
        {
            public static SplitTestGroup Enabled = new SplitTestGroup("Enabled");
            public static SplitTestGroup Disabled = new SplitTestGroup("Disabled");
        }
    }
}
