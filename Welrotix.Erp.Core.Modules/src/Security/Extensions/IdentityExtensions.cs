/*
 * Claim lookups on an IIdentity that cast it to ClaimsIdentity, so any other IIdentity makes the
 * cast throw InvalidCastException. One overload matches on type alone, built from
 * SecurityConstants.ClaimTypePrefix plus the given name, and ignores the value. The other overload
 * requires both the type and the value to match.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;
using Welrotix.Erp.Core.Utilities;
using Welrotix.Erp.Foundation.Constants;
using Welrotix.Erp.Foundation.Entities;
using Welrotix.Erp.Foundation.Extensions;

namespace Welrotix.Erp.Core.Modules.Security.Extensions {
    public static class IdentityExtensions {

        public static bool HasClaim(this IIdentity identity, string claimValue) {
            return ((ClaimsIdentity)identity).HasClaim(delegate(Claim claim) { return (claim.Type == SecurityConstants.ClaimTypePrefix + claimValue); });
        }

        public static bool HasClaim(this IIdentity identity, Claim claim) {
            return ((ClaimsIdentity)identity).HasClaim(delegate(Claim c) { return (c.Type == claim.Type && c.Value == claim.Value); });
        }
    }
}
