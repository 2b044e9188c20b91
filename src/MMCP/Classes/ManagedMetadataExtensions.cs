/*
 * Turns a SharePoint managed metadata term set into flat TermHierarchyData nodes and queries them
 * as a tree. Each node is built from a Term, TermSet or TermStore and carries its parent node,
 * built recursively, so a term node holds its whole ancestor chain up to the term store, whose
 * ParentNode is null. GetTermHierarchyData builds the nodes for one term set. GetRootTerms and
 * FilterTerms then pick the top level, or the children of a chosen node, from that list,
 * deduplicated by HierarchyID and sorted by display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;
using System.Web.UI.WebControls;

namespace MMCP
{
    public static class ManagedMetadataExtensions
    {
        #region Extensions 
        public static IEnumerable<TermHierarchyData> GetAllTerms(this TaxonomySession session, string TermGroupName, string TermSetName, string delimiter)
        {


            TermStore tStore = session.DefaultKeywordsTermStore;
            Group gr = tStore.Groups[TermGroupName];
            TermSet set = gr.TermSets[TermSetName];

            return GetTermHierarchyData(set, set.Name, set.Id.ToString("N"));

            
        }

        public static string NormalizeTaxonomyPath(this string value)
        {
            // Maps both commas and semicolons to dots, e.g. "A,B;C" becomes "A.B.C".
            return value.Replace(',', '.').Replace(';', '.');
        }



        public static TermHierarchyData GetDataForTerm(this Term term){
            // HierarchyID is the term Guid in "N" form (32 hex digits, no dashes), the key the
            // comparers and filters match on.
            return new TermHierarchyData() {
                HasChilds = (term.TermsCount > 0),
                HierarchyID = term.Id.ToString("N"),
                DisplayName = term.Name,
                ParentNode = GetParentForTerm(term)
            };
        }

        public static TermHierarchyData GetParentForTerm(this Term term){
            // Nested terms point to their parent term, top-level terms to their term set, and
            // anything else to the term store, which ends the chain.
            if (term.Parent != null) return GetDataForTerm(term.Parent);
            if (term.TermSet != null) return GetData(term.TermSet);
            return GetData(term.TermStore);
        }
       

        public static TermHierarchyData GetData(this TermSet termset)
        {
            return new TermHierarchyData()
            {
                DisplayName = termset.Name,
                HierarchyID = termset.Id.ToString("N"),
                HasChilds = termset.Terms.Count > 0,
                ParentNode = GetData(termset.TermStore)
            };
        }

        public static TermHierarchyData GetData(this TermStore termstore)
        {
            return new TermHierarchyData()
            {
                DisplayName = termstore.Name,
                HierarchyID = termstore.Id.ToString("N"),
                HasChilds = true,
                ParentNode = null
            };
        }

        /// <summary>
        /// Ancestors are collected nearest first, then reversed so index 0 is the root; depth must
        /// be below the ancestor count or the indexer throws. For term B under term A in set S of
        /// store T the list is T, S, A, and depth 1 gives S.
        /// </summary>
        public static TermHierarchyData GetParentNode(this TermHierarchyData data, int depth)
        {
            List<TermHierarchyData> ret = new List<TermHierarchyData>();
            TermHierarchyData currentNode = data.ParentNode;
            while (currentNode != null)
            {
                
                ret.Add(currentNode);
                currentNode = currentNode.ParentNode;
            }
            ret.Reverse();

            return ret[depth];
        }

        public static IEnumerable<TermHierarchyData> GetTermHierarchyData(this TermSet termSet, string Context, string ContextHierarchyID)
        {
            // Ordering by path puts a parent term before its own children.
            var terms = from term
                              in termSet.GetAllTerms()
                     where term.IsAvailableForTagging
                     orderby term.GetPath()
                     select term;

            // Distinct keeps the first node for each HierarchyID.
            return terms.Select(GetDataForTerm).Distinct(new TermHierarchyDataComparer());
        }


        #endregion

        #region shared methods





        #endregion



        #region Internal


        /// <summary>
        /// Get all Parent Nodes of the ParentNode
        /// </summary>
        /// <param name="terms"></param>
        /// <returns></returns>
        internal static IEnumerable<TermHierarchyData> GetRootTerms(this IEnumerable<TermHierarchyData> terms)
        {
            // Depth 1 is the level just below the term store, which for nodes from GetDataForTerm
            // is their term set.
            IEnumerable<TermHierarchyData> roots = (from term
                                                       in terms
                                                         let parentTerm = GetParentNode(term, 1)
                                                       select parentTerm).Distinct(new TermHierarchyDataComparer());

            return roots.OrderBy(n => n.DisplayName);
        }

        /// <summary>
        /// Get Terms with ParentID Equal to ParentNodeId
        /// </summary>
        /// <param name="terms"></param>
        /// <param name="ParentNodeId"></param>
        /// <returns></returns>
        internal static IEnumerable<TermHierarchyData> FilterTerms(this IEnumerable<TermHierarchyData> terms, string ParentNodeId)
        {
            // Every node passed in must have a ParentNode, which holds for term and term set
            // nodes.
            IEnumerable<TermHierarchyData> children = (from path
                                                   in terms
                                                   where string.Equals(path.ParentNode.HierarchyID, ParentNodeId, StringComparison.InvariantCultureIgnoreCase)
                                                   select path).Distinct(new TermHierarchyDataComparer());

            return children.OrderBy(n => n.DisplayName);
        } 

        #endregion
    }
}
