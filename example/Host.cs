/*
 * Builds the in-memory farm the provider runs against and loads the provider the way a host would.
 * FillFarm gives a site a Company group with three term sets, binds three profile properties to
 * them and tags two profiles. CreateFeatureReceiver and CreateProvider then use reflection to
 * build objects, first from Feature.xml and then from the registration the receiver adds.
 * FeatureActivated must run between the two Create calls, because CreateProvider takes the
 * registration that activation puts into SPClaimProviderManager.Local.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Web;
using System.Xml.Linq;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Taxonomy;

namespace Example
{
    // SharePoint's part: fill a farm, activate the feature that Feature.xml names,
    // create the provider from its registration and serve a request to a site.
    static class Host
    {
        // Tracing reads its settings at first use, and within a request outside ASP.NET's hosting
        // Mono's System.Web can't give them: read them before any request.
        static Host() { Trace.Refresh(); }

        public static SPSite FillFarm(string url)
        {
            // SPSite finds an existing site by URL, ignoring case and a trailing slash, so two
            // FillFarm calls with one URL would add a second Company group to the same store;
            // JobTests gives each call a new URL.
            SPSite site = new SPSite(url);
            Group group = new TaxonomySession(site).DefaultKeywordsTermStore.CreateGroup("Company");
            TermSet responsibilities = group.CreateTermSet("Responsibilities");
            TermSet skills = group.CreateTermSet("Skills");
            TermSet interests = group.CreateTermSet("Interests");
            UserProfileManager profiles = new UserProfileManager(SPServiceContext.GetContext(site));
            ProfileSubtypePropertyManager properties = profiles.DefaultProfileSubtypeProperties;
            // GetPropertyByName gives null for a name the manager doesn't define, so a misspelt
            // name throws NullReferenceException here.
            properties.GetPropertyByName("SPS-Responsibility").CoreProperty.TermSet = responsibilities;
            properties.GetPropertyByName("SPS-Skills").CoreProperty.TermSet = skills;
            properties.GetPropertyByName("SPS-Interests").CoreProperty.TermSet = interests;

            Term security = responsibilities.CreateTerm("Security");
            Term programming = skills.CreateTerm("Programming");
            Term csharp = programming.CreateTerm("CSharp");
            Term design = skills.CreateTerm("Design");
            Term sailing = interests.CreateTerm("Sailing");
            Term chess = interests.CreateTerm("Chess");
            // Alice holds Chess too, and the tests expect her claims to be only Security, CSharp
            // and Sailing.
            chess.IsAvailableForTagging = false;

            UserProfile alice = profiles.CreateUserProfile(@"contoso\alice");
            alice.GetProfileValueCollection("SPS-Responsibility").AddTaxonomyTerm(security);
            alice.GetProfileValueCollection("SPS-Skills").AddTaxonomyTerm(csharp);
            alice.GetProfileValueCollection("SPS-Interests").AddTaxonomyTerm(sailing);
            alice.GetProfileValueCollection("SPS-Interests").AddTaxonomyTerm(chess);
            profiles.CreateUserProfile(@"contoso\bob").GetProfileValueCollection("SPS-Skills").AddTaxonomyTerm(design);
            return site;
        }

        public static SPClaimProviderFeatureReceiver CreateFeatureReceiver()
        {
            XElement feature = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Features", "ClaimsFeature", "Feature.xml"));
            // The two attributes join into an assembly-qualified name; a missing attribute throws
            // NullReferenceException, and with throwOnError true a type that can't be loaded
            // throws instead of giving null.
            Type receiver = Type.GetType(feature.Attribute("ReceiverClass").Value + ", " + feature.Attribute("ReceiverAssembly").Value, true);
            return (SPClaimProviderFeatureReceiver)Activator.CreateInstance(receiver);
        }

        public static SPClaimProvider CreateProvider(SPClaimProviderDefinition registration)
        {
            Type provider = Assembly.Load(registration.AssemblyName).GetType(registration.TypeName, true);
            // The provider type needs a public constructor taking one string, which the base class
            // stores as DisplayName.
            return (SPClaimProvider)Activator.CreateInstance(provider, registration.DisplayName);
        }

        public static void BeginRequest(SPSite site)
        {
            HttpContext.Current = new HttpContext(new HttpRequest(string.Empty, site.Url, string.Empty), new HttpResponse(new StringWriter()));
            // SPContext.Current reads the web from this key, so without it SPContext.Current gives
            // null.
            HttpContext.Current.Items["HttpHandlerSPWeb"] = site.OpenWeb();
        }
    }
}
