// Stand-in for SharePoint Server's user profile service (can't be had here): each site's user profiles.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Taxonomy;

namespace Microsoft.Office.Server.UserProfiles
{
    public class UserProfileManager
    {
        readonly SiteData site;

        public UserProfileManager(SPServiceContext serviceContext) { site = serviceContext.Site; }

        public ProfileSubtypePropertyManager DefaultProfileSubtypeProperties { get { return site.Properties; } }

        public bool UserExists(string accountName) { return site.Profiles.ContainsKey(accountName); }

        public UserProfile GetUserProfile(string accountName)
        {
            if (!UserExists(accountName))
                throw new UserNotFoundException(accountName);
            return site.Profiles[accountName];
        }

        public UserProfile CreateUserProfile(string accountName)
        {
            return site.Profiles[accountName] = new UserProfile { DisplayName = accountName };
        }
    }

    public class ProfileSubtypePropertyManager
    {
        readonly Dictionary<string, ProfileSubtypeProperty> properties = new Dictionary<string, ProfileSubtypeProperty>();

        /// <summary>
        /// Only these three properties exist here, while SharePoint's default subtype holds many
        /// more, such as AccountName.
        /// </summary>
        internal ProfileSubtypePropertyManager()
        {
            Add("SPS-Responsibility", "Ask Me About");
            Add("SPS-Skills", "Skills");
            Add("SPS-Interests", "Interests");
        }

        void Add(string name, string displayName)
        {
            properties[name] = new ProfileSubtypeProperty { Name = name, DisplayName = displayName, CoreProperty = new CoreProperty() };
        }

        public ProfileSubtypeProperty GetPropertyByName(string name)
        {
            ProfileSubtypeProperty property;
            properties.TryGetValue(name, out property);
            return property;
        }
    }

    public class ProfileSubtypeProperty
    {
        public string Name { get; internal set; }
        public string DisplayName { get; internal set; }
        public CoreProperty CoreProperty { get; internal set; }
    }

    public class CoreProperty
    {
        public TermSet TermSet { get; set; }
    }

    public class UserProfile
    {
        readonly Dictionary<string, ProfileValueCollectionBase> values = new Dictionary<string, ProfileValueCollectionBase>();

        public string DisplayName { get; set; }

        public ProfileValueCollectionBase GetProfileValueCollection(string propertyName)
        {
            if (!values.ContainsKey(propertyName))
                values[propertyName] = new ProfileValueCollectionBase();
            return values[propertyName];
        }
    }

    public class ProfileValueCollectionBase
    {
        readonly List<Term> terms = new List<Term>();

        /// <summary>
        /// An added term counts at once here, while SharePoint keeps a profile's changes only after
        /// its Commit.
        /// </summary>
        public void AddTaxonomyTerm(Term term) { terms.Add(term); }

        public Term[] GetTaxonomyTerms() { return terms.ToArray(); }
    }

    public class UserNotFoundException : Exception
    {
        public UserNotFoundException(string message) : base(message) { }
    }
}
