/*
 * Maps the ContactPersonItem entity onto the BAS_CUSTOMERS_CONTACTS table with Entity Framework 6
 * fluent configuration, giving each mapped property a column whose name differs from it. The
 * mapping only takes effect once an instance is added to a DbModelBuilder, as
 * CoreDataContext.OnModelCreating does.
 */
using System.ComponentModel.DataAnnotations.Schema;

using System.Data.Entity.ModelConfiguration;




using Welrotix.Erp.Core.Modules.Contacts.Entities;



namespace Welrotix.Erp.Core.Modules.Contacts.Data
{
 public class ContactPersonItemTypeConfiguration : EntityTypeConfiguration<ContactPersonItem>
 {
  public ContactPersonItemTypeConfiguration()
  {
   this.ToTable("BAS_CUSTOMERS_CONTACTS");

   //Key                           
   this.HasKey(e => e.Id);

   //Properties
   this.Property(e => e.Id)                             .HasColumnName("ID")                     .HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
   this.Property(e => e.Location)                       .HasColumnName("LOCATION");
   this.Property(e => e.ContactId)                      .HasColumnName("CUSTID");
   this.Property(e => e.Salutation)                     .HasColumnName("CONTADDR");
   this.Property(e => e.Title)                          .HasColumnName("CONTTITLE");
   // The name columns are in the opposite order from ContactPersonTypeConfiguration: LastName is
   // stored in CONTNAME1 and FirstName in CONTNAME2. Swapping these two lines would exchange the
   // names on every read and write.
   this.Property(e => e.LastName)                       .HasColumnName("CONTNAME1");
   this.Property(e => e.FirstName)                      .HasColumnName("CONTNAME2");
   this.Property(e => e.Job)                            .HasColumnName("CONTPOS");
   this.Property(e => e.Mobile)                         .HasColumnName("MOBILE");
   this.Property(e => e.Phone1)                         .HasColumnName("PHONE1");
   this.Property(e => e.Phone2)                         .HasColumnName("PHONE2");
   this.Property(e => e.Fax)                            .HasColumnName("FAX");
   this.Property(e => e.EMail)                          .HasColumnName("EMAIL");
   this.Property(e => e.EditUser)                       .HasColumnName("EDITUSER");
   this.Property(e => e.EditDate)                       .HasColumnName("EDITDATE");
   // AppId has no column, so its value is neither loaded nor saved.
   this.Ignore(e => e.AppId);
  }
 }
}
