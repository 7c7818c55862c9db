/*
 * Names a split test group with identity semantics: == and Equals compare references, so only the
 * shared static instances in each test's Groups class match each other. GetHashCode uses the name,
 * which stays consistent with reference equality.
 */
using System.Collections.Generic;

namespace SplitTesting
{
    public sealed class SplitTestGroup
    {
        /// <summary>
        /// Each read creates a new instance, so it equals no other group, not even another read of
        /// None.
        /// </summary>
        public static SplitTestGroup None
        {
            get { return new SplitTestGroup("None"); }
        }

        public SplitTestGroup(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; }

        public override string ToString()
        {
            return GroupName;
        }

        public static bool operator ==(SplitTestGroup obj1, SplitTestGroup obj2)
        {
            return (ReferenceEquals(obj1, obj2));
        }

        public static bool operator !=(SplitTestGroup obj1, SplitTestGroup obj2)
        {
            return (!(obj1 == obj2));
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return -528381089 + EqualityComparer<string>.Default.GetHashCode(GroupName);
            }
        }
    }
}
