using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Welrotix.Erp.Foundation.Entities;
using Welrotix.Erp.Foundation.Extensions;

namespace Welrotix.Erp.Core.Utilities
{
	public static class IdentityUserRightsExtensions
	{
		/// <summary>
		/// The user group of the identity in this database.
		/// </summary>
		public static int GetUserGroup(this IIdentity identity, int databaseId)
		{
			return ClaimsIdentityExtensions.GetUserGroup((ClaimsIdentity)identity, databaseId);
		}

		/// <summary>
		/// True when the identity holds the claims of all these rights.
		/// </summary>
		public static bool HasUserRights(this IIdentity identity, params UserRight[] rights)
		{
			var claimsIdentity = (ClaimsIdentity)identity;
			return rights.All(right =>
			{
				var claim = right.ToClaim();
				return claimsIdentity.HasClaim(claim.Type, claim.Value);
			});
		}
	}
}
