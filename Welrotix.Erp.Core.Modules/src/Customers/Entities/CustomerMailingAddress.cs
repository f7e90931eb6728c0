/*
 * Plain data holder for one mailing address of a contact, filled from V_DERP_MAILINGADDRESSES
 * through CustomerMailingAddressTypeConfiguration. ContactId ties it to its owner, and Kind tells
 * the addresses of one contact apart.
 */
using Welrotix.Erp.Core.Modules.Customers.Enums;

namespace Welrotix.Erp.Core.Modules.Customers.Entities
{
    public class CustomerMailingAddress
    {
        public int Id { get; set; }
        /// <summary>
        /// Kind is stored by its integer value, so renumbering the enum members changes how
        /// existing rows read.
        /// </summary>
        public CustomerMailingAddressKind Kind { get; set; }
        public int ContactId { get; set; }
        public string Salutation { get; set; }
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string CompanyNameAffix { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Mobile { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Fax { get; set; }
        public string EMail { get; set; }
        public string Website { get; set; }
        public string Street { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
    }
}
