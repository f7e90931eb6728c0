/*
 * Claims identity with authentication type "Bearer" that starts with a name claim and a "User"
 * role claim. Callers can replace a claim by type or read a claim's value, and reading throws when
 * the claim is absent.
 */
namespace Welrotix.Foundation.Security.Models
{
    using System.Security.Claims;

    public class WelrotixClaimsIdentity : ClaimsIdentity
    {
        public WelrotixClaimsIdentity(string userName)
            : base("Bearer")
        {
            this.AddOrUpdateClaim(DefaultNameClaimType, userName);
            this.AddOrUpdateClaim(DefaultRoleClaimType, "User");
        }

        /// <summary>
        /// Only the first claim of the given type is removed, so if several share the type, the
        /// rest stay alongside the new one.
        /// </summary>
        public void AddOrUpdateClaim(string type, string value)
        {
            var claim = this.FindFirst(type);
            if (claim != null)
                this.RemoveClaim(claim);

            claim = new Claim(type, value);
            AddClaim(claim);
        }

        public string GetClaimValue(string type)
        {
            var claim = this.FindFirst(type);
            if (claim == null)
                throw new System.ArgumentOutOfRangeException("Claimtype '" + type + "' not found on current identity '" + Name + "'");
            return claim.Value;
        }
    }
}
