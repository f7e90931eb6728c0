using System;

namespace Welrotix.Erp.Core.Modules.Contacts.Entities
{
    /// <summary>
    /// Datenmodell für Ansprechpartner (BAS_CUSTOMERS_CONTACTS)
    /// </summary>
    public class ContactPersonItem
    {
        /// <summary>
        /// Interner Schlüssel
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Interner Schlüssel der App
        /// </summary>
        public Nullable<int> AppId { get; set; }
        /// <summary>
        /// Datensatzart
        /// </summary>
        public Nullable<int> Location { get; set; }
        /// <summary>
        /// Schlüssel des Kontakts
        /// </summary>
        public int ContactId { get; set; }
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
        /// <summary>
        /// Ersteller-Id
        /// </summary>
        public Nullable<int> EditUser { get; set; }
        /// <summary>
        /// Ersteller-Datum
        /// </summary>
        public Nullable<DateTime> EditDate { get; set; }
    }
}
