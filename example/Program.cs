/*
 * Runs the provider once end to end and prints what each call gives. Once the farm, registration
 * and request are set up, it asks for claims for three logins, browses the hierarchy from the top
 * and then under Skills, resolves CSharp by name, path, id and claim, searches for 'prog' and
 * deactivates the feature. The entity from the first resolve supplies the id and claim for the
 * later ones, so that resolve must find exactly one term.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.WebControls;

namespace Example
{
    // Plays SharePoint's part for MMCP: see Host.cs and README.md.
    static class Program
    {
        /// <summary>
        /// FormsRole is the one entity type the provider lists; JobTests shows that any other type
        /// gets nothing back.
        /// </summary>
        static readonly string[] FormsRole = { SPClaimEntityTypes.FormsRole };

        static void Main()
        {
            SPSite site = Host.FillFarm("http://localhost/sites/example");
            Uri context = new Uri(site.Url);

            SPClaimProviderFeatureReceiver receiver = Host.CreateFeatureReceiver();
            receiver.FeatureActivated(new SPFeatureReceiverProperties());
            // Single throws unless exactly one provider is registered; FeatureActivated first
            // removes an entry with the same type and assembly, so activating again still leaves
            // one.
            SPClaimProviderDefinition registration = SPClaimProviderManager.Local.ClaimProviders.Single();
            Console.WriteLine("Registered: {0} ({1}), {2}, {3}", registration.DisplayName, registration.Description, registration.TypeName, registration.AssemblyName);
            SPClaimProvider provider = Host.CreateProvider(registration);

            Host.BeginRequest(site);
            // Bob has only Design, and nobody has no profile, which gives an empty list printed as
            // none.
            foreach (string login in new[] { @"i:0#.w|contoso\alice", @"i:0#.w|contoso\bob", @"i:0#.w|contoso\nobody" })
            {
                List<SPClaim> claims = new List<SPClaim>();
                provider.FillClaimsForEntity(context, new SPClaim("http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname", login, "http://www.w3.org/2001/XMLSchema#string", "SecurityTokenService"), claims);
                // Only the first claim's type is printed; the tests require every claim to carry
                // the same one.
                Console.WriteLine("Claims for {0}: {1}", login, claims.Count == 0 ? "none" : claims[0].ClaimType + " = " + string.Join(", ", claims.Select(c => c.Value)));
            }

            SPProviderHierarchyTree top = new SPProviderHierarchyTree(provider.Name, provider.DisplayName, null, true);
            // A null node id asks for the top level, whose children the tests expect to be the
            // bound term sets.
            provider.FillHierarchy(context, FormsRole, null, 1, top);
            Console.WriteLine("Hierarchy: {0}", string.Join(", ", top.Children.Select(n => n.Name)));
            SPProviderHierarchyNode skills = top.Children.Single(n => n.Name == "Skills");
            SPProviderHierarchyTree level = new SPProviderHierarchyTree(provider.Name, skills.Name, skills.HierarchyNodeID, true);
            provider.FillHierarchy(context, FormsRole, skills.HierarchyNodeID, 1, level);
            // Per the tests, the entities here are Skills.Design and Skills.Programming, and the
            // only node is Programming, the one term with terms under it.
            Console.WriteLine("Under Skills: terms {0}; nodes {1}", Show(level.EntityData), string.Join(", ", level.Children.Select(n => n.Name)));

            List<PickerEntity> resolved = new List<PickerEntity>();
            provider.FillResolve(context, FormsRole, "csharp", resolved);
            Console.WriteLine("Resolve 'csharp': {0}", Show(resolved));
            PickerEntity csharp = resolved.Single();
            foreach (string input in new[] { "skills.programming.csharp", csharp.Claim.Value })
            {
                // FillResolve appends to the list, so it is cleared before each call.
                resolved.Clear();
                provider.FillResolve(context, FormsRole, input, resolved);
                Console.WriteLine("Resolve '{0}': {1}", input, Show(resolved));
            }
            resolved.Clear();
            provider.FillResolve(context, FormsRole, csharp.Claim, resolved);
            Console.WriteLine("Resolve claim {0}: {1}", csharp.Claim.Value, Show(resolved));

            SPProviderHierarchyTree found = new SPProviderHierarchyTree(provider.Name, provider.DisplayName, null, true);
            // The tests expect Skills.Programming and Skills.Programming.CSharp for this text.
            provider.FillSearch(context, FormsRole, "prog", null, 10, found);
            Console.WriteLine("Search 'prog': {0}", Show(found.EntityData));

            receiver.FeatureDeactivating(new SPFeatureReceiverProperties());
            // Deactivation removes the registration with the provider's type and assembly, so this
            // prints 0.
            Console.WriteLine("After deactivating: {0} claim providers registered", SPClaimProviderManager.Local.ClaimProviders.Count);
        }

        static string Show(IEnumerable<PickerEntity> entities)
        {
            return string.Join(", ", entities.Select(e => e.DisplayText + " [" + e.Claim.Value + "]"));
        }
    }
}
