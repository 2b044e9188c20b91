/*
 * Treats two TermHierarchyData nodes as the same when their HierarchyID strings match ignoring
 * case, which lets Distinct drop repeated terms.
 */
using System;
using System.Collections.Generic;


namespace MMCP
{
    //Implimentation of IEqualityComparer<T> for TermHierarchyData

    public class TermHierarchyDataComparer : IEqualityComparer<TermHierarchyData> {


        #region IEqualityComparer Members

        public bool Equals(TermHierarchyData x, TermHierarchyData y) {         
            return string.Equals(x.HierarchyID, y.HierarchyID, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(TermHierarchyData obj) {
            return obj.HierarchyID.GetHashCode();
        }


        #endregion
    }
}
