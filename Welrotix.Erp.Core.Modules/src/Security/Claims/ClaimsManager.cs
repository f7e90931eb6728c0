/*
 * Adds permission claims to an identity. The identity's user group for the given database is
 * passed, together with relayAccess, to UserRightsService, and each returned right that is marked
 * IsSet becomes a claim.
 */
using System.Security.Claims;
using System.Security.Principal;
using Welrotix.Erp.Core.Modules.UserRights.Services;
using Welrotix.Erp.Foundation.Extensions;

namespace Welrotix.Erp.Core.Modules.Security.Claims {
    public class ClaimsManager {

        public void AddUserClaims(ClaimsIdentity identity, int dbId, bool relayAccess) {
            var userRightsService = new UserRightsService();

            foreach (var claim in userRightsService.Get(identity.GetUserGroup(dbId), dbId, relayAccess)) {
                if (claim.IsSet) {
                    identity.AddClaim(claim.ToClaim());
                }
            }
        }

    }
}
