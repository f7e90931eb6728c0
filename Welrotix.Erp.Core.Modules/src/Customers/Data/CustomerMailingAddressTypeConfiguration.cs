/*
 * Entity Framework mapping that binds CustomerMailingAddress to the V_DERP_MAILINGADDRESSES view,
 * keys it on Id and gives every property an explicit upper-case column name.
 */
using System.Data.Entity.ModelConfiguration;
using Welrotix.Erp.Core.Modules.Customers.Entities;

namespace Welrotix.Erp.Core.Modules.Customers.Data
{
    public class CustomerMailingAddressTypeConfiguration : EntityTypeConfiguration<CustomerMailingAddress>
    {
        public CustomerMailingAddressTypeConfiguration()
        {
            ToTable("V_DERP_MAILINGADDRESSES");

            HasKey(e => e.Id);

            Property(e => e.Id).HasColumnName("ID");

            // ContactId links an address to its contact. No navigation property or foreign key is
            // configured here, so lookups by owner go through this column.
            Property(e => e.ContactId).HasColumnName("CONTACTID");

            // Kind is an enum property, which Entity Framework stores by its underlying integer
            // value in the KIND column.
            Property(e => e.Kind).HasColumnName("KIND");
            Property(e => e.Title).HasColumnName("TITLE");
            Property(e => e.Salutation).HasColumnName("SALUTATION");
            Property(e => e.CompanyName).HasColumnName("COMPANYNAME");
            Property(e => e.CompanyNameAffix).HasColumnName("COMPANYNAMEAFFIX");
            Property(e => e.FirstName).HasColumnName("FIRSTNAME");
            Property(e => e.LastName).HasColumnName("LASTNAME");
            Property(e => e.Mobile).HasColumnName("MOBILE");
            Property(e => e.Phone1).HasColumnName("PHONE1");
            Property(e => e.Phone2).HasColumnName("PHONE2");
            Property(e => e.Fax).HasColumnName("FAX");
            Property(e => e.EMail).HasColumnName("EMAIL");
            Property(e => e.Website).HasColumnName("WEBSITE");
            Property(e => e.Street).HasColumnName("STREET");
            Property(e => e.ZipCode).HasColumnName("ZIPCODE");
            Property(e => e.City).HasColumnName("CITY");
            Property(e => e.Country).HasColumnName("COUNTRY");
        }
    }
}
