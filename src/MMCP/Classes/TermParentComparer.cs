/*
 * Compares TermHierarchyData nodes by their ParentNode through object.Equals, so the outcome
 * follows TermHierarchyData's own equality.
 */
using System;
using System.Collections.Generic;

namespace MMCP {
    public class TermParentComparer : IEqualityComparer<TermHierarchyData> {


        #region IEqualityComparer Members

        public bool Equals(TermHierarchyData x, TermHierarchyData y) {
            return object.Equals(x.ParentNode, y.ParentNode);
        }

        public int GetHashCode(TermHierarchyData obj) {
            return obj.ParentNode.GetHashCode();
        }


        #endregion
    }
}
