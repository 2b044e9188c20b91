// Stand-in for SharePoint Server (can't be had here): the farm's sites, each with its own term store and user profiles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint.Taxonomy;

namespace Microsoft.SharePoint
{
    internal class SiteData
    {
        internal readonly Guid ID = Guid.NewGuid();
        internal readonly string Url;
        internal readonly TermStore TermStore = new TermStore { Name = "Managed Metadata Service" };
        internal readonly Dictionary<string, UserProfile> Profiles = new Dictionary<string, UserProfile>(StringComparer.OrdinalIgnoreCase);
        internal readonly ProfileSubtypePropertyManager Properties = new ProfileSubtypePropertyManager();

        internal SiteData(string url) { Url = url; }
    }

    public class SPSite : IDisposable
    {
        static readonly List<SiteData> Farm = new List<SiteData>();
        internal readonly SiteData Data;

        public SPSite(string url)
        {
            url = url.TrimEnd('/');
            // A URL the farm lacks adds a new site here, while SharePoint's SPSite constructor
            // throws FileNotFoundException for it.
            Data = Farm.Find(s => string.Equals(s.Url, url, StringComparison.OrdinalIgnoreCase));
            if (Data == null)
                Farm.Add(Data = new SiteData(url));
        }

        public SPSite(Guid id)
        {
            Data = Farm.Find(s => s.ID == id);
            if (Data == null)
                throw new FileNotFoundException("The farm has no site " + id);
        }

        public Guid ID { get { return Data.ID; } }

        public string Url { get { return Data.Url; } }

        public SPWeb OpenWeb() { return new SPWeb { Site = this }; }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        public SPSite Site { get; internal set; }

        public void Dispose() { }
    }

    public class SPContext
    {
        public SPSite Site { get; private set; }

        public static SPContext Current
        {
            get
            {
                SPWeb web = HttpContext.Current == null ? null : HttpContext.Current.Items["HttpHandlerSPWeb"] as SPWeb;
                return web == null ? null : new SPContext { Site = web.Site };
            }
        }
    }

    public class SPServiceContext
    {
        internal SiteData Site;

        public static SPServiceContext GetContext(SPSite site) { return new SPServiceContext { Site = site.Data }; }

        public static SPServiceContext GetContext(HttpContext context) { return GetContext(new SPSite(context.Request.Url.ToString())); }
    }

    public static class SPSecurity
    {
        /// <summary>
        /// The code runs as the current caller here, while SharePoint runs it under the application
        /// pool's identity.
        /// </summary>
        public static void RunWithElevatedPrivileges(Action secureCode) { secureCode(); }
    }

    public class SPFeatureReceiverProperties { }
}
