// Stand-in for SharePoint Server (can't be had here): claims, claim providers and their registration.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPClaim
    {
        public SPClaim(string claimType, string value, string valueType, string originalIssuer)
        {
            ClaimType = claimType;
            Value = value;
            ValueType = valueType;
            OriginalIssuer = originalIssuer;
        }

        public string ClaimType { get; private set; }
        public string Value { get; private set; }
        public string ValueType { get; private set; }
        public string OriginalIssuer { get; private set; }
    }

    public static class SPClaimEntityTypes
    {
        public const string FormsRole = "FormsRole";
    }

    // The Fill* members are protected internal so that the host (here the tests and the example) can call them.
    public abstract class SPClaimProvider
    {
        protected SPClaimProvider(string displayName) { DisplayName = displayName; }

        public string DisplayName { get; private set; }
        public abstract string Name { get; }
        public abstract bool SupportsEntityInformation { get; }
        public abstract bool SupportsHierarchy { get; }
        public abstract bool SupportsResolve { get; }
        public abstract bool SupportsSearch { get; }

        protected internal abstract void FillClaimsForEntity(Uri context, SPClaim entity, List<SPClaim> claims);
        protected internal abstract void FillClaimTypes(List<string> claimTypes);
        protected internal abstract void FillClaimValueTypes(List<string> claimValueTypes);
        protected internal abstract void FillEntityTypes(List<string> entityTypes);
        protected internal abstract void FillHierarchy(Uri context, string[] entityTypes, string hierarchyNodeID, int numberOfLevels, SPProviderHierarchyTree hierarchy);
        protected internal abstract void FillResolve(Uri context, string[] entityTypes, SPClaim resolveInput, List<PickerEntity> resolved);
        protected internal abstract void FillResolve(Uri context, string[] entityTypes, string resolveInput, List<PickerEntity> resolved);
        protected internal abstract void FillSchema(SPProviderSchema schema);
        protected internal abstract void FillSearch(Uri context, string[] entityTypes, string searchPattern, string hierarchyNodeID, int maxCount, SPProviderHierarchyTree searchTree);

        protected SPClaim CreateClaim(string claimType, string claimValue, string claimValueType)
        {
            // The issuer here is the provider's Name as it stands, while SharePoint gives a
            // provider's claims an original issuer of the form ClaimProvider:Name.
            return new SPClaim(claimType, claimValue, claimValueType, Name);
        }

        protected PickerEntity CreatePickerEntity() { return new PickerEntity(); }

        public static bool EntityTypesContain(string[] entityTypes, string entityType)
        {
            return Array.IndexOf(entityTypes, entityType) >= 0;
        }
    }

    public class SPClaimProviderDefinition
    {
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string AssemblyName { get; set; }
        public string TypeName { get; set; }
    }

    public class SPClaimProviderManager
    {
        /// <summary>
        /// Registrations live in this in-memory list for the life of the process, while SharePoint
        /// keeps them in the farm's configuration.
        /// </summary>
        public static SPClaimProviderManager Local { get; } = new SPClaimProviderManager();

        public List<SPClaimProviderDefinition> ClaimProviders { get; } = new List<SPClaimProviderDefinition>();

        // An encoded identity claim "i:0#.w|contoso\alice" holds the login after the '|'.
        public static SPClaim DecodeUserIdentifierClaim(SPClaim encodedClaim)
        {
            string value = encodedClaim.Value;
            if (!value.StartsWith("i:0") || value.IndexOf('|') != 6)
                throw new ArgumentException("Not an encoded identity claim: " + value);
            return new SPClaim(encodedClaim.ClaimType, value.Substring(7), encodedClaim.ValueType, encodedClaim.OriginalIssuer);
        }
    }

    public abstract class SPClaimProviderFeatureReceiver
    {
        public abstract string ClaimProviderAssembly { get; }
        public abstract string ClaimProviderDescription { get; }
        public abstract string ClaimProviderDisplayName { get; }
        public abstract string ClaimProviderType { get; }

        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            Unregister();
            SPClaimProviderManager.Local.ClaimProviders.Add(new SPClaimProviderDefinition
            {
                DisplayName = ClaimProviderDisplayName,
                Description = ClaimProviderDescription,
                AssemblyName = ClaimProviderAssembly,
                TypeName = ClaimProviderType
            });
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { Unregister(); }

        void Unregister()
        {
            SPClaimProviderManager.Local.ClaimProviders.RemoveAll(d => d.TypeName == ClaimProviderType && d.AssemblyName == ClaimProviderAssembly);
        }
    }
}
