/*
 * Names the four data operations that checkClaim maps to permission claims.
 */
using System.Security.Principal;

namespace Welrotix.Foundation.Data.Enums
{
	public enum CrudOperation
	{
        Create = 0,
        Read = 1,
        Update = 2,
        Delete = 3
	}
}
