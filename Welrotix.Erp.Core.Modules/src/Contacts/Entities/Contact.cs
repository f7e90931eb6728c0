using System;

namespace Welrotix.Erp.Core.Modules.Contacts.Entities
{
    /// <summary>
    /// Stammdaten eines Kontakts (Kunde, Interessent). Not an entity of its own: each subtype maps
    /// these properties onto its own view.
    /// </summary>
    public abstract class Contact
    {
        /// <summary>
        /// Interner Schlüssel
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Nummer
        /// </summary>
        public Nullable<int> Number { get; set; }
        /// <summary>
        /// Interner Schlüssel der App
        /// </summary>
        public Nullable<int> AppId { get; set; }
        public String Category { get; set; }
        public String DisplayName { get; set; }
        public String Title { get; set; }
        public String Salutation { get; set; }
        public String CompanyName { get; set; }
        public String CompanyNameAffix { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Mobile { get; set; }
        public String Phone1 { get; set; }
        public String Phone2 { get; set; }
        public String Fax { get; set; }
        public String EMail { get; set; }
        public String Website { get; set; }
        public String Street { get; set; }
        public String ZipCode { get; set; }
        public String City { get; set; }
        public String Country { get; set; }
        public String Notes { get; set; }
    }
}
