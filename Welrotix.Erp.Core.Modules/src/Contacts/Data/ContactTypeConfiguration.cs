/*
 * Provides one shared EF6 mapping for any entity type derived from Contact. It names a column for
 * each persisted property, covering the number, category and name fields, phone and mail, address
 * and notes. No table name is set here, so EF conventions decide it unless other configuration
 * does.
 */
using System.ComponentModel.DataAnnotations.Schema;

using System.Data.Entity.ModelConfiguration;




using Welrotix.Erp.Core.Modules.Contacts.Entities;



namespace Welrotix.Erp.Core.Modules.Contacts.Data
{
 public class ContactTypeConfiguration<TContactType> : EntityTypeConfiguration<TContactType> where TContactType : Contact
 {
  /// <summary>
  /// Id keeps EF's default key-generation convention, unlike ContactPersonTypeConfiguration, which
  /// sets it to None. Making one match the other changes who must supply Id on insert.
  /// </summary>
  public ContactTypeConfiguration()
  {
  
   
   //Key                           
   this.HasKey(e => e.Id);

   //Properties
   this.Property(e => e.Id)                             .HasColumnName("ID");
   this.Property(e => e.Number)                         .HasColumnName("NUMBER");
   this.Property(e => e.Category)                       .HasColumnName("CATEGORY");
   // DisplayName is mapped as an ordinary stored column rather than a computed one, so whatever
   // value the entity holds is written as it is.
   this.Property(e => e.DisplayName)                    .HasColumnName("DISPLAYNAME");
   this.Property(e => e.Title)                          .HasColumnName("TITLE");
   this.Property(e => e.Salutation)                     .HasColumnName("SALUTATION");
   this.Property(e => e.CompanyName)                    .HasColumnName("COMPANYNAME");
   this.Property(e => e.CompanyNameAffix)               .HasColumnName("COMPANYNAMEAFFIX");
   this.Property(e => e.FirstName)                      .HasColumnName("FIRSTNAME");
   this.Property(e => e.LastName)                       .HasColumnName("LASTNAME");
   this.Property(e => e.Mobile)                         .HasColumnName("MOBILE");
   this.Property(e => e.Phone1)                         .HasColumnName("PHONE1");
   this.Property(e => e.Phone2)                         .HasColumnName("PHONE2");
   this.Property(e => e.Fax)                            .HasColumnName("FAX");
   this.Property(e => e.EMail)                          .HasColumnName("EMAIL");
   this.Property(e => e.Website)                        .HasColumnName("WEBSITE");
   this.Property(e => e.Street)                         .HasColumnName("STREET");
   this.Property(e => e.ZipCode)                        .HasColumnName("ZIPCODE");
   this.Property(e => e.City)                           .HasColumnName("CITY");
   this.Property(e => e.Country)                        .HasColumnName("COUNTRY");
   this.Property(e => e.Notes)                          .HasColumnName("NOTES");
   
   // AppId is left out of the model, so queries cannot filter on it and it is never saved.
   this.Ignore(e => e.AppId);
 
  }
 }
}
