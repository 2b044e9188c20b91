/*
 * Implements a SharePoint claim provider that turns managed-metadata terms into FormsRole claims.
 * When a token is built, FillClaimsForEntity decodes the user's identity claim, loads the user
 * profile and adds one claim for each term that GetMetaMembershipTerms returns. The people picker
 * paths (hierarchy, resolve and search) all start from one term list built by GetAggregatedTerms.
 * Each matching term becomes a PickerEntity through GetPickerEntity. TermHierarchyData gives each
 * term its display path by walking its ParentNode links.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Taxonomy;
using System.IO;
using Microsoft.Office.Server.UserProfiles;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint.Administration;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace MMCP
{
    /// <summary>
    /// One term in a tree: HierarchyID identifies it, and ParentNode links lead up to its root.
    /// </summary>
    public class TermHierarchyData
    {
        /// <summary>
        /// The dotted path without the root level. For Org &gt; Dept &gt; Team, Team's Path is
        /// "Dept.Team".
        /// </summary>
        public string Path { get { return GetPath(1); } }
        public string DisplayName { get; set; }
        public string HierarchyID { get; set; }
        public TermHierarchyData ParentNode { get; set; }
        public bool HasChilds { get; set; }
        /// <summary>
        /// Collects this node and its ancestors, reverses them so the root comes first, skips
        /// countToSkip nodes from the top, and joins the remaining display names with dots.
        /// </summary>
        private string GetPath(int countToSkip)
        {
            string path = string.Empty;
            List<TermHierarchyData> list = new List<TermHierarchyData>();
            TermHierarchyData node = this;
            while (node != null)
            {
                list.Add(node);
                node = node.ParentNode;
            }
            list.Reverse();

            foreach (TermHierarchyData p in list.Skip(countToSkip))
                path += string.Format("{0}.", p.DisplayName);

            // Removes the trailing separator that the loop leaves after the last name.
            return path.TrimEnd('.');
        }
    }


    /// <summary>
    /// All claims use one claim type and a string value type. Both are declared below and reported
    /// by FillClaimTypes and FillClaimValueTypes.
    /// </summary>
    public class MetaMembershipClaimProvider : SPClaimProvider
    {
        readonly char[] Delimiters = new char[] { '.', ',', ';' };
        private Dictionary<SPClaim, IEnumerable<SPClaim>> _cache = new Dictionary<SPClaim, IEnumerable<SPClaim>>();

        public MetaMembershipClaimProvider(string displayName)
            : base(displayName)
        { }

        public override bool SupportsEntityInformation { get { return true; } }

        public override bool SupportsHierarchy { get { return true; } }

        public override bool SupportsResolve { get { return true; } }

        public override bool SupportsSearch { get { return true; } }

        internal static string ProviderDisplayName { get { return "Meta Membership"; } }

        internal static string ProviderInternalName { get { return "MMCP"; } }

        /// <summary>
        /// Reuses the internal name so picker entities are grouped under it.
        /// </summary>
        internal static string EntityGroupName
        {
            get { return ProviderInternalName; }
        }

        public override string Name { get { return ProviderInternalName; } }

        private static string ClaimType { get { return @"http://schema.company.com/mmcp"; } }

        private static string SAPClaimValueType { get { return @"http://www.w3.org/2001/XMLSchema#string"; } }

        /// <summary>
        /// Any exception in the body, including a missing profile, is caught and written to debug
        /// output, so the caller gets an empty list rather than an error.
        /// </summary>
        private IEnumerable<SPClaim> InitializeClaims(Uri context, SPClaim entity)
        {
            IList<SPClaim> claims = new List<SPClaim>();

            try
            {
                SPClaim processedEntity = entity;

                // If decoding throws, the undecoded entity is kept and used as is.
                try { // adding try because 801 do not decode identity claim
                    processedEntity = SPClaimProviderManager.DecodeUserIdentifierClaim(entity);
                }
                catch (Exception ex)
                { 
                }
                System.Diagnostics.Debug.WriteLine("SPClaimProviderManager.DecodeUserIdentifierClaim = " + processedEntity);

                if (processedEntity == null)
                    throw new ArgumentNullException("argument");

                string login = processedEntity.Value;

                System.Diagnostics.Debug.WriteLine("Value = " + login);

                if (string.IsNullOrEmpty(login))
                    throw new ArgumentNullException("login");

                // A null profile is turned into UserNotFoundException, which the outer catch logs,
                // so the result is no claims.
                UserProfile userProfile = login.GetUserProfile();
                if (null == userProfile)
                    throw new UserNotFoundException(login);

                IEnumerable<Term> terms = userProfile.GetMetaMembershipTerms();

                // Format "N" writes the term GUID as 32 hex digits without hyphens or braces.
                foreach (var term in terms)
                    claims.Add(base.CreateClaim(ClaimType, term.Id.ToString("N"), SAPClaimValueType));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }

            return claims;
        }

        /// <summary>
        /// Appends to the caller's list rather than replacing it, and it adds nothing when the
        /// lookup fails.
        /// </summary>
        protected override void FillClaimsForEntity(Uri context, SPClaim entity, List<SPClaim> claims)
        {
            if (null == entity)
                throw new ArgumentNullException("entity");
            if (null == claims)
                throw new ArgumentNullException("claims");

            claims.AddRange(InitializeClaims(context, entity));
        }

        protected override void FillClaimTypes(List<string> claimTypes)
        {
            if (null == claimTypes)
                throw new ArgumentNullException("claimTypes");

            claimTypes.Add(ClaimType);
        }

        protected override void FillClaimValueTypes(List<string> claimValueTypes)
        {
            if (null == claimValueTypes)
                throw new ArgumentNullException("claimValueTypes");

            claimValueTypes.Add(SAPClaimValueType);
        }

        /// <summary>
        /// GetRootTerms decides which terms are top-level. Each root becomes a node that the picker
        /// offers to expand when HasChilds is set.
        /// </summary>
        private void CreateRootNodes(SPProviderHierarchyTree hierarchy, IEnumerable<TermHierarchyData> paths)
        {
            IEnumerable<TermHierarchyData> roots = paths.GetRootTerms();

            foreach (TermHierarchyData root in roots)
            {
                SPProviderHierarchyNode node = new SPProviderHierarchyNode(ProviderDisplayName, root.DisplayName, root.HierarchyID, root.HasChilds);
                hierarchy.AddChild(node);
            }
        }

        /// <summary>
        /// Expands one node. Every term that FilterTerms selects for parentNodeId is added as a
        /// selectable entity. Terms with children are also added as child nodes so the picker can
        /// drill further down.
        /// </summary>
        private void CreateParentedNodes(SPProviderHierarchyTree parentNode, IEnumerable<TermHierarchyData> paths, string parentNodeId)
        {
            IEnumerable<TermHierarchyData> filterTerms = paths.FilterTerms(parentNodeId);

            foreach (TermHierarchyData p in filterTerms)
            {

                SPProviderHierarchyNode node = new SPProviderHierarchyNode(ProviderDisplayName, p.DisplayName, p.HierarchyID, p.HasChilds);
                if (p.HasChilds)
                    parentNode.AddChild(node);

                parentNode.AddEntity(GetPickerEntity(p));
            }
        }

        /// <summary>
        /// Builds the shared list used by hierarchy, resolve and search, and does not read context.
        /// Duplicates are removed with TermHierarchyDataComparer and the terms are ordered by
        /// HierarchyID. A null from GetSocialTerms stays null through the ?. operators, and every
        /// caller returns early when that happens.
        /// </summary>
        private IEnumerable<TermHierarchyData> GetAggregatedTerms(Uri context)
        {
            IEnumerable<TermHierarchyData> paths = MMCP.UserProfileExtensions.GetSocialTerms()?.Distinct(new TermHierarchyDataComparer());

            return paths?.OrderBy(p => p.HierarchyID);
        }

        private void InitializeHierarchy(Uri context, SPProviderHierarchyTree hierarchy, string currentNodeID)
        {
            // Clears entity data so the tree holds only what this call adds.
            hierarchy.EntityData.Clear();

            IEnumerable<TermHierarchyData> paths = GetAggregatedTerms(context);
            if (null == paths)
                return;

            // An empty node ID asks for the top level; any other ID asks for that node's children.
            // Only one level is filled per call.
            if (string.IsNullOrEmpty(currentNodeID))
            {
                CreateRootNodes(hierarchy, paths);
            }
            else
            {
                CreateParentedNodes(hierarchy, paths, currentNodeID);
            }
        }

        protected override void FillHierarchy(Uri context, string[] entityTypes, string hierarchyNodeID, int numberOfLevels, SPProviderHierarchyTree hierarchy)
        {

            // Requests for other entity types get nothing back, because every entity this provider
            // creates is typed FormsRole.
            if (!SPClaimProvider.EntityTypesContain(entityTypes, SPClaimEntityTypes.FormsRole))
                return;

            InitializeHierarchy(context, hierarchy, hierarchyNodeID);
        }

        /// <summary>
        /// Both overloads lead to FillResolveInternal; this one resolves the claim's Value.
        /// </summary>
        protected override void FillResolve(Uri context, string[] entityTypes, SPClaim resolveInput, List<PickerEntity> resolved)
        {
            FillResolveInternal(context, entityTypes, resolveInput.Value, resolved);
        }

        protected override void FillResolve(Uri context, string[] entityTypes, string resolveInput, List<PickerEntity> resolved)
        {
            FillResolveInternal(context, entityTypes, resolveInput, resolved);
        }

        static readonly object _lock = new object();

        /// <summary>
        /// Exact match with case ignored. The input matches a term when it equals that term's
        /// HierarchyID, DisplayName or Path after all are lowercased. For example, "dept.team"
        /// resolves a term whose Path is "Dept.Team", and more than one term can match.
        /// </summary>
        private void FillResolveInternal(Uri context, string[] entityTypes, string resolveInput, List<PickerEntity> resolved)
        {
            if (!SPClaimProvider.EntityTypesContain(entityTypes, SPClaimEntityTypes.FormsRole))
                return;

            // Invariant lowercasing keeps the comparison the same under any culture.
            string invarInput = resolveInput.ToLowerInvariant();

            IEnumerable<TermHierarchyData> paths = GetAggregatedTerms(context);
            if (null == paths)
                return;

            // Every match is a new, already-resolved entity from GetPickerEntity.
            IEnumerable<PickerEntity> entities = from term in paths
                                                 let invarId = term.HierarchyID.ToLowerInvariant()
                                                 let invarName = term.DisplayName.ToLowerInvariant()
                                                 let invarPath = term.Path.ToLowerInvariant()
                                                 where invarInput.Equals(invarId) || invarInput.Equals(invarName) || invarInput.Equals(invarPath)
                                                 select GetPickerEntity(term);

            resolved.AddRange(entities);
        }

        protected override void FillSchema(SPProviderSchema schema)
        {
            schema.AddSchemaElement(new SPSchemaElement(PeopleEditorEntityDataKeys.DisplayName, "Display Name", SPSchemaElementType.Both));
        }

        protected override void FillEntityTypes(List<string> entityTypes)
        {
            entityTypes.Add(SPClaimEntityTypes.FormsRole);
        }

        /// <summary>
        /// Substring match with case ignored, over the same three fields that resolve uses. For
        /// example, the pattern "tea" finds a term with path "Dept.Team". Matches go straight onto
        /// the search tree as entities.
        /// </summary>
        protected override void FillSearch(Uri context, string[] entityTypes, string searchPattern, string hierarchyNodeID, int maxCount, SPProviderHierarchyTree searchTree)
        {
            if (!SPClaimProvider.EntityTypesContain(entityTypes, SPClaimEntityTypes.FormsRole))
                return;

            string invarPattern = searchPattern.ToLowerInvariant();

            IEnumerable<TermHierarchyData> paths = GetAggregatedTerms(context);
            if (null == paths)
                return;

            IEnumerable<PickerEntity> found = from term in paths
                                              let invarId = term.HierarchyID.ToLowerInvariant()
                                              let invarName = term.DisplayName.ToLowerInvariant()
                                              let invarPath = term.Path.ToLowerInvariant()
                                              where invarId.Contains(invarPattern) || invarName.Contains(invarPattern) || invarPath.Contains(invarPattern)
                                              select GetPickerEntity(term);

            searchTree.AddEntities(found);
        }

        /// <summary>
        /// Builds a resolved FormsRole entity whose claim value is the term's HierarchyID.
        /// DisplayText shows the dotted Path, and DisplayName holds the term's own name for the
        /// schema element added in FillSchema.
        /// </summary>
        private PickerEntity GetPickerEntity(TermHierarchyData term)
        {
            PickerEntity pe = CreatePickerEntity();
            pe.Claim = CreateClaim(ClaimType, term.HierarchyID, SAPClaimValueType);
            pe.Description = ProviderDisplayName + " : " + term.Path;
            pe.DisplayText = term.Path;
            pe.EntityData[PeopleEditorEntityDataKeys.DisplayName] = term.DisplayName;
            pe.EntityType = SPClaimEntityTypes.FormsRole;
            pe.IsResolved = true;
            pe.EntityGroupName = EntityGroupName;

            return pe;
        }
    }
}
