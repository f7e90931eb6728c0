using System;

namespace Welrotix.Erp.Core.Modules.Contacts.Entities
{
    /// <summary>
    /// Ansprechpartner eines Kontakts. Not an entity of its own: each subtype maps these
    /// properties onto its own view.
    /// </summary>
    public abstract class ContactPerson
    {
        /// <summary>
        /// Interner Schlüssel
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Schlüssel des Kontakts
        /// </summary>
        public int ContactId { get; set; }
        /// <summary>
        /// Interner Schlüssel der App
        /// </summary>
        public Nullable<int> AppId { get; set; }
        public String Salutation { get; set; }
        public String Title { get; set; }
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Job { get; set; }
        public String Mobile { get; set; }
        public String Phone1 { get; set; }
        public String Phone2 { get; set; }
        public String Fax { get; set; }
        public String EMail { get; set; }
    }
}
