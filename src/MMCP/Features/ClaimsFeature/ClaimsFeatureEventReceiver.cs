/*
 * Registers MetaMembershipClaimProvider with the farm through the base SharePoint claim provider
 * feature receiver. The receiver supplies the provider's assembly, type, display name and
 * description, and both activation and deactivation hand straight back to the base receiver, which
 * does the registration work.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Security.Policy;

namespace MMCP.Features.ClaimsFeature
{
    /// <summary>
    /// Claims Provider EventReceiver
    /// https://msdn.microsoft.com/en-us/library/ff632594.aspx
    /// </summary>
    [Guid("16235921-27ce-4e4d-b29c-bda04ace0452")]
    public class ClaimsFeatureEventReceiver : SPClaimProviderFeatureReceiver
    {
        /// <summary>
        /// The full assembly name together with the full type name below lets the farm load the
        /// provider class from this assembly.
        /// </summary>
        public override string ClaimProviderAssembly { get { return typeof(MetaMembershipClaimProvider).Assembly.FullName; } }

        public override string ClaimProviderDescription { get { return "Meta Membership Claim Provider"; } }

        /// <summary>
        /// Shares the provider's own constant so the registration and the picker nodes show the
        /// same name.
        /// </summary>
        public override string ClaimProviderDisplayName { get { return MetaMembershipClaimProvider.ProviderDisplayName; } }

        public override string ClaimProviderType { get { return typeof(MetaMembershipClaimProvider).FullName; } }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            base.FeatureActivated(properties);
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            base.FeatureDeactivating(properties);
        }
    }
}
