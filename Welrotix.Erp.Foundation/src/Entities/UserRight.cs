using System.Globalization;
using System.Security.Claims;
using Welrotix.Erp.Foundation.Constants;

namespace Welrotix.Erp.Foundation.Entities
{
    /// <summary>
    /// A right of a module; user groups are granted rights by Id.
    /// </summary>
    public class UserRight
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsSet { get; set; }

        /// <summary>
        /// The claim that stands for this right: type ClaimTypePrefix + Name, value the Id.
        /// </summary>
        public Claim ToClaim()
        {
            return new Claim(SecurityConstants.ClaimTypePrefix + Name, Id.ToString(CultureInfo.InvariantCulture));
        }
    }
}
