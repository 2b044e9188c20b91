/*
 * xUnit tests that drive the provider the way the example does and check each Fill* result against
 * the farm that Host.FillFarm builds. xUnit makes a new instance for each test, so each test gets
 * its own site, receiver, provider and request from the field initializers and the constructor.
 * Sites differ per test, but all registrations sit in the one process-wide
 * SPClaimProviderManager.Local list, so two tests activating or deactivating at once would change
 * each other's list. The helpers wrap each Fill* call in fresh collections and hand back what was
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.WebControls;
using Xunit;

// The claim provider registrations are the farm's, shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MMCP.Tests
{
    // Each test fills a farm of its own, as example/Host.cs does, and calls MMCP as the host does:
    // the feature that Feature.xml names activated, the provider created from its registration, within a request to the site.
    public class JobTests
    {
        static readonly string[] FormsRole = { SPClaimEntityTypes.FormsRole };
        /// <summary>
        /// A new GUID per test gives a URL no earlier test used, since SPSite reuses the data of a
        /// site with the same URL.
        /// </summary>
        readonly SPSite site = Host.FillFarm("http://localhost/sites/" + Guid.NewGuid().ToString("N"));
        readonly SPClaimProviderFeatureReceiver receiver = Host.CreateFeatureReceiver();
        readonly SPClaimProvider provider;
        readonly Uri context;

        /// <summary>
        /// Field initializers run first, so the farm and receiver exist here; activation must come
        /// before Single reads the registration.
        /// </summary>
        public JobTests()
        {
            receiver.FeatureActivated(new SPFeatureReceiverProperties());
            provider = Host.CreateProvider(SPClaimProviderManager.Local.ClaimProviders.Single());
            context = new Uri(site.Url);
            Host.BeginRequest(site);
        }

        /// <summary>
        /// Searches every term in the Company group, nested ones included, and gives the id as 32
        /// hex digits without hyphens, the form claim values are compared in; Single throws unless
        /// exactly one term has the name.
        /// </summary>
        string Id(string termName)
        {
            TermStore store = new TaxonomySession(site).DefaultKeywordsTermStore;
            return store.Groups["Company"].TermSets.SelectMany(s => s.GetAllTerms()).Single(t => t.Name == termName).Id.ToString("N");
        }

        List<SPClaim> Claims(string login)
        {
            List<SPClaim> claims = new List<SPClaim>();
            provider.FillClaimsForEntity(context, new SPClaim("http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname", login, "http://www.w3.org/2001/XMLSchema#string", "SecurityTokenService"), claims);
            return claims;
        }

        SPProviderHierarchyTree Hierarchy(string[] entityTypes, string nodeId)
        {
            // A null nodeId asks for the top level, and one level is filled per call.
            SPProviderHierarchyTree tree = new SPProviderHierarchyTree(provider.Name, provider.DisplayName, nodeId, true);
            provider.FillHierarchy(context, entityTypes, nodeId, 1, tree);
            return tree;
        }

        List<PickerEntity> Resolve(string[] entityTypes, string input)
        {
            List<PickerEntity> resolved = new List<PickerEntity>();
            provider.FillResolve(context, entityTypes, input, resolved);
            return resolved;
        }

        List<PickerEntity> Search(string[] entityTypes, string pattern)
        {
            SPProviderHierarchyTree tree = new SPProviderHierarchyTree(provider.Name, provider.DisplayName, null, true);
            provider.FillSearch(context, entityTypes, pattern, null, 10, tree);
            return tree.EntityData;
        }

        [Fact]
        public void ActivatingTheFeatureRegistersTheProviderAndDeactivatingRemovesIt()
        {
            SPClaimProviderDefinition registration = SPClaimProviderManager.Local.ClaimProviders.Single();
            Assert.Equal("Meta Membership", registration.DisplayName);
            Assert.Equal("Meta Membership Claim Provider", registration.Description);
            Assert.Equal(typeof(MetaMembershipClaimProvider).AssemblyQualifiedName, registration.TypeName + ", " + registration.AssemblyName);
            Assert.Equal("Meta Membership", provider.DisplayName);

            // After this the list is empty, and the next test's constructor registers the provider
            // again.
            receiver.FeatureDeactivating(new SPFeatureReceiverProperties());
            Assert.Empty(SPClaimProviderManager.Local.ClaimProviders);
        }

        [Fact]
        public void ClaimsAreTheAvailableTermsOnTheProfile()
        {
            List<SPClaim> claims = Claims(@"i:0#.w|contoso\alice");
            Assert.All(claims, c => Assert.Equal("http://schema.company.com/mmcp", c.ClaimType));
            // Alice's profile holds four terms, but Chess isn't available for tagging, so three
            // values remain; both sides are sorted because claim order isn't checked.
            Assert.Equal(new[] { Id("Security"), Id("CSharp"), Id("Sailing") }.OrderBy(v => v), claims.Select(c => c.Value).OrderBy(v => v));

            // A bare login with no i:0#.w| prefix must give the same claims as the encoded one.
            Assert.Equal(claims.Select(c => c.Value), Claims(@"contoso\alice").Select(c => c.Value));
            // An account with no profile gives an empty list rather than an exception.
            Assert.Empty(Claims(@"i:0#.w|contoso\nobody"));
        }

        [Fact]
        public void DescribesItself()
        {
            Assert.Equal("MMCP", provider.Name);
            Assert.True(provider.SupportsEntityInformation && provider.SupportsHierarchy && provider.SupportsResolve && provider.SupportsSearch);
            List<string> claimTypes = new List<string>(), valueTypes = new List<string>(), entityTypes = new List<string>();
            provider.FillClaimTypes(claimTypes);
            provider.FillClaimValueTypes(valueTypes);
            provider.FillEntityTypes(entityTypes);
            Assert.Equal(new[] { "http://schema.company.com/mmcp" }, claimTypes);
            Assert.Equal(new[] { "http://www.w3.org/2001/XMLSchema#string" }, valueTypes);
            Assert.Equal(FormsRole, entityTypes);
            SPProviderSchema schema = new SPProviderSchema();
            provider.FillSchema(schema);
            Assert.Equal("Display Name", schema.SchemaElements.Single(e => e.Key == PeopleEditorEntityDataKeys.DisplayName).DisplayName);
        }

        [Fact]
        public void BrowsesTermSetsThenTheTermsUnderANode()
        {
            SPProviderHierarchyTree top = Hierarchy(FormsRole, null);
            // The sets were created as Responsibilities, Skills, Interests, so this expects them
            // sorted by name.
            Assert.Equal(new[] { "Interests", "Responsibilities", "Skills" }, top.Children.Select(n => n.Name));

            SPProviderHierarchyTree skills = Hierarchy(FormsRole, top.Children.Single(n => n.Name == "Skills").HierarchyNodeID);
            // Display text is the term's path within its set joined with dots, and only terms
            // directly under the node appear.
            Assert.Equal(new[] { "Skills.Design", "Skills.Programming" }, skills.EntityData.Select(e => e.DisplayText));
            // Design has no child terms, so Programming, which has CSharp under it, is the only
            // child node.
            SPProviderHierarchyNode programming = skills.Children.Single();
            Assert.Equal(Id("Programming"), programming.HierarchyNodeID);
            Assert.Equal(new[] { "Skills.Programming.CSharp" }, Hierarchy(FormsRole, programming.HierarchyNodeID).EntityData.Select(e => e.DisplayText));

            // A property with no term set bound: the failure stays within MMCP, the picker gets nothing.
            new UserProfileManager(SPServiceContext.GetContext(site)).DefaultProfileSubtypeProperties.GetPropertyByName("SPS-Interests").CoreProperty.TermSet = null;
            Assert.Empty(Hierarchy(FormsRole, null).Children);
        }

        [Fact]
        public void ResolvesByIdNameOrPathAndFromAClaim()
        {
            // Upper-case input still matches CSharp, so name matching ignores case.
            PickerEntity entity = Resolve(FormsRole, "CSHARP").Single();
            Assert.Equal(Id("CSharp"), entity.Claim.Value);
            Assert.Equal("Meta Membership : Skills.Programming.CSharp", entity.Description);
            Assert.Equal("CSharp", entity.EntityData[PeopleEditorEntityDataKeys.DisplayName]);
            Assert.True(entity.IsResolved);
            Assert.Equal(entity.Claim.Value, Resolve(FormsRole, "skills.programming.csharp").Single().Claim.Value);
            Assert.Equal(entity.Claim.Value, Resolve(FormsRole, Id("CSharp")).Single().Claim.Value);
            // Part of a name doesn't resolve, unlike search, which matches contained text.
            Assert.Empty(Resolve(FormsRole, "Sharp"));

            List<PickerEntity> resolved = new List<PickerEntity>();
            provider.FillResolve(context, FormsRole, entity.Claim, resolved);
            Assert.Equal(entity.Claim.Value, resolved.Single().Claim.Value);
        }

        [Fact]
        public void SearchFindsTheTermsThatContainTheText()
        {
            // CSharp's own name lacks 'prog', so the match takes in its path; the results are
            // sorted because their order isn't fixed.
            Assert.Equal(new[] { "Skills.Programming", "Skills.Programming.CSharp" }, Search(FormsRole, "PROG").Select(e => e.DisplayText).OrderBy(t => t));
        }

        [Fact]
        public void OtherEntityTypesGetNothing()
        {
            // Each call with an entity type other than FormsRole comes back empty.
            string[] users = { "User" };
            Assert.Empty(Hierarchy(users, null).Children);
            Assert.Empty(Resolve(users, "CSharp"));
            Assert.Empty(Search(users, "CSharp"));
        }

        [Fact]
        public void TermsNotAvailableForTaggingAreLeftOut()
        {
            string interests = Hierarchy(FormsRole, null).Children.Single(n => n.Name == "Interests").HierarchyNodeID;
            // Chess, not available for tagging, is missing from its set's terms.
            Assert.Equal(new[] { "Interests.Sailing" }, Hierarchy(FormsRole, interests).EntityData.Select(e => e.DisplayText));
        }

        [Fact]
        public void LibraryCalls()
        {
            // The expected paths are sorted, while the terms were created as Programming, CSharp,
            // Design.
            Assert.Equal(new[] { "Skills.Design", "Skills.Programming", "Skills.Programming.CSharp" },
                new TaxonomySession(site).GetAllTerms("Company", "Skills", ".").Select(t => t.Path));
            // Both ';' and ',' become '.' here.
            Assert.Equal("Skills.Programming.CSharp", "Skills;Programming,CSharp".NormalizeTaxonomyPath());

            UserProfile alice = @"contoso\alice".GetUserProfile();
            // Order follows the properties, Responsibility, Skills and then Interests, with Chess
            // left out.
            Assert.Equal(new[] { "Security", "CSharp", "Sailing" }, alice.GetMetaMembershipTerms().Select(t => t.Name));
            Assert.Equal(new[] { "Sailing" }, alice.GetProfileFieldValues("SPS-Interests").Select(t => t.Name));
            // An account with no profile gives null, not the UserNotFoundException that
            // UserProfileManager.GetUserProfile throws.
            Assert.Null(@"contoso\nobody".GetUserProfile());
            // The farm has six terms, and Chess alone is not available for tagging.
            Assert.Equal(5, UserProfileExtensions.GetSocialTerms().Count());
        }
    }
}
