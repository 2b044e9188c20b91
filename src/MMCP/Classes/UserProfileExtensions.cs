/*
 * Reads taxonomy terms stored in SharePoint user profile properties and builds term hierarchy data
 * for the properties named in propList. Work that needs a UserProfileManager goes through
 * InternalExecuteProfileOperation, which runs the delegate with elevated privileges under a newly
 * built HttpContext for the current site and restores the original context afterwards.
 * GetSocialTerms and GetUserProfile pass no error callback, so a failure yields the default of the
 * result type instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Server;
using Microsoft.Office.Server.UserProfiles;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web;
using Microsoft.SharePoint.Taxonomy;
using System.IO;
using System.Security.Principal;
using System.Diagnostics;

namespace MMCP
{
    public static class UserProfileExtensions
    {
        #region UserProfile Extensions
        public static IEnumerable<Term> GetProfileFieldValues(this UserProfile profile, string propName)
        {


            List<Term> emptyReturn = new List<Term>();

            // A null profile, or a property with no value collection, yields an empty list rather
            // than null.
            if (profile == null) return emptyReturn;


            ProfileValueCollectionBase pcb = profile.GetProfileValueCollection(propName);

            if (pcb == null) return emptyReturn;


            Term[] termsOnProperty = pcb.GetTaxonomyTerms();

            // Only terms still available for tagging are kept; the query is lazy, so it runs again
            // each time the result is enumerated, including by the debug loop below.
            IEnumerable<Term> availableTerms = from t
                                                in termsOnProperty
                                               where t.IsAvailableForTagging
                                               select t;

            availableTerms = availableTerms.Distinct();

            foreach (Term term in availableTerms)
                Debug.WriteLine(string.Format("Profile: {0} Prop: {1} Term: {2}", profile.DisplayName, propName, term));


            return availableTerms;
        }

        /// <summary>
        /// Profile property names searched for taxonomy terms by GetMetaMembershipTerms and
        /// GetSocialTerms.
        /// </summary>
        public static readonly List<string> propList = new List<string>()
            {
                "SPS-Responsibility",
            "SPS-Skills",
            "SPS-Interests",
            };

        public static IEnumerable<Term> GetProfileFieldValues(this UserProfile profile, IEnumerable<string> propNames)
        {
            // Results for each property are chained with Concat and stay lazy until the caller
            // enumerates them; nulls are dropped and repeats removed at the end.
            IEnumerable<Term> ret = new List<Term>();

            foreach (string propName in propNames)
            {
                IEnumerable<Term> terms = profile.GetProfileFieldValues(propName);  
                    ret = ret.Concat(terms);
            }

            return ret.Where(term => term != null).Distinct();
        }

        /// <summary>
        /// gets all values from "metadata Properties"
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public static  IEnumerable<Term> GetMetaMembershipTerms(this UserProfile profile){

            return profile.GetProfileFieldValues(propList);

 
        }
        #endregion

        #region Shared Methods

        public static IEnumerable<TermHierarchyData> GetSocialTerms(){
                // For each property in propList, follows the profile property to its core
                // property's term set and gathers that set's hierarchy data. ToList runs the query
                // inside the elevated context, before the HttpContext is restored and the site is
                // disposed.
                return InternalExecuteProfileOperation<IEnumerable<TermHierarchyData>>((manager) =>
                {
                    //Get the mappings from the List
                    
                    return (from propName
                               in propList
                           let propMgr = manager.DefaultProfileSubtypeProperties
                           let prop = propMgr.GetPropertyByName(propName)
                           let coreProp = prop.CoreProperty
                           let termSet = coreProp.TermSet
                           let termSetDataList = ManagedMetadataExtensions.GetTermHierarchyData(termSet, prop.DisplayName, string.Format("{0}{1}{2}", termSet.Id.ToString("N"), termSet.Name, prop.Name))
                           from data in termSetDataList
                           select data).ToList();

                }, null);
        }




        #endregion


        #region Internal Methods

        /// <summary>
        /// executes the delegated code in the context of the profile service application
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Operation"></param>
        /// <param name="onError"></param>
        /// <returns></returns>
        internal static T InternalExecuteProfileOperation<T>(Func<UserProfileManager, T> Operation, Action<Exception> onError){
         

            if (Operation == null) throw new ArgumentNullException("Operation");

            // Stays default(T) if Operation throws; the exception goes to onError when one is
            // given and is otherwise dropped.
            T ret = default(T);
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                HttpContext origContext = System.Web.HttpContext.Current;
                // The SPSite is reopened from the current context's site ID inside the elevated
                // block so that it carries the elevated identity; SPContext.Current must therefore
                // be set.
                using (SPSite site = new SPSite(SPContext.Current.Site.ID))
                using (SPWeb web = site.OpenWeb())
                {
                    try
                    {
                        // A fresh HttpContext for the site URL, with the current Windows identity
                        // as its user, lets SPServiceContext.GetContext resolve the service
                        // context for this site.
                        HttpContext context = new HttpContext(new HttpRequest(string.Empty, site.Url, string.Empty), new HttpResponse(new StringWriter()));
                        HttpContext.Current = context;
                        HttpContext.Current.User = new GenericPrincipal(WindowsIdentity.GetCurrent(), new string[] { });
                        SPServiceContext serviceContext = SPServiceContext.GetContext(HttpContext.Current);


                        if (context.Items["HttpHandlerSPWeb"] == null)
                            context.Items["HttpHandlerSPWeb"] = web;

                        if (context.Items["Microsoft.Office.ServerContext"] == null)
                            context.Items["Microsoft.Office.ServerContext"] = serviceContext;


                        UserProfileManager profileManager = new UserProfileManager(serviceContext);
                        

                        ret = Operation(profileManager);
                    

                    }
                    catch (Exception error)
                    {
                        if (onError != null) onError(error);
                    }
                    finally
                    {
                        // The caller's HttpContext is put back whether Operation succeeds or
                        // fails.
                        HttpContext.Current = origContext;
                    }
                }

            });

            return ret;
        }


        #endregion

        #region UserExtensions

        public static UserProfile GetUserProfile(this string strAccountName)
        {
           
            
                return InternalExecuteProfileOperation<UserProfile>((manager) =>
                {
                    // Returns null when the account has no profile, and also when the lookup
                    // throws, since no error callback is passed.
                    if (manager.UserExists(strAccountName))
                        return manager.GetUserProfile(strAccountName);

                    
                    return null;
                }, null);

           
            
        }


            

      
        #endregion


}

}
