/*
 * Describes one split test: its identifiers, its possible groups, and the group assigned through
 * Init.
 */
using System.Collections.Generic;

namespace SplitTesting
{
    public interface ISplitTest
    {
        string Identifier { get; }
        string StorageKey { get; }
        string PaymentParametersIdentifier { get; }
        SplitTestGroup CurrentGroup { get; }
        IEnumerable<SplitTestGroup> TestGroups { get; }
        void Init(SplitTestGroup currentGroup);
    }
}
