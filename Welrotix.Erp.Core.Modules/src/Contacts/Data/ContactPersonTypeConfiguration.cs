/*
 * Provides one shared EF6 mapping for any entity type derived from ContactPerson. The generic
 * parameter lets a single constructor set the key, the columns and the ignored members for each
 * subtype. It calls no ToTable, so EF conventions decide the table name unless other configuration
 * sets it.
 */
using System.ComponentModel.DataAnnotations.Schema;

using System.Data.Entity.ModelConfiguration;




using Welrotix.Erp.Core.Modules.Contacts.Entities;



namespace Welrotix.Erp.Core.Modules.Contacts.Data
{
 public class ContactPersonTypeConfiguration<TContactType> : EntityTypeConfiguration<TContactType> where TContactType : ContactPerson
 {
  /// <summary>
  /// Id is marked DatabaseGeneratedOption.None, so the database assigns no value and the
  /// application must set each row's Id before insert.
  /// </summary>
  public ContactPersonTypeConfiguration()
  {
  
   
   //Key                           
   this.HasKey(e => e.Id);

   //Properties
   this.Property(e => e.Id)                             .HasColumnName("ID")                     .HasDatabaseGeneratedOption(DatabaseGeneratedOption.None);
   this.Property(e => e.ContactId)                      .HasColumnName("CONTACTID");
   this.Property(e => e.Salutation)                     .HasColumnName("SALUTATION");
   this.Property(e => e.Title)                          .HasColumnName("TITLE");
   this.Property(e => e.FirstName)                      .HasColumnName("FIRSTNAME");
   this.Property(e => e.LastName)                       .HasColumnName("LASTNAME");
   this.Property(e => e.Job)                            .HasColumnName("JOB");
   this.Property(e => e.Mobile)                         .HasColumnName("MOBILE");
   this.Property(e => e.Phone1)                         .HasColumnName("PHONE1");
   this.Property(e => e.Phone2)                         .HasColumnName("PHONE2");
   this.Property(e => e.Fax)                            .HasColumnName("FAX");
   this.Property(e => e.EMail)                          .HasColumnName("EMAIL");
   
   // AppId is excluded from the model and never persisted.
   this.Ignore(e => e.AppId);
 
  }
 }
}
