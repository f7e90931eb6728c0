using Welrotix.Erp.Core.Modules.System.Enums;
using Welrotix.Erp.Foundation.Enums;
using Newtonsoft.Json;
using System;

namespace Welrotix.Erp.Core.Modules.Contacts.Entities
{
    /// <summary>
    /// TORVOTEC.Erp Datenmodell für Stammdaten
    /// </summary>
    public class ContactItem
    {
        /// <summary>
        /// Interner Schlüssel
        /// <remarks>
        /// Fortschreibung durch Datenbank
        /// </remarks>
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Nummer
        /// <remarks>
        /// Pflichtfeld, wird bei Speicherung von Kunden fortgeschrieben
        /// </remarks>
        /// </summary>
        public Nullable<int> Number { get; set; }
        /// <summary>
        /// Interessensnummer
        /// </summary>
        public Nullable<int> InteresstNumber { get; set; }
        /// <summary>
        /// Interner Schlüssel der TORVOTEC.Axapta App
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Nullable<int> AppId { get; set; }
        /// <summary>
        /// Datensatztyp
        /// <remarks>
        /// Pflichtfeld, Kunden, Interessenten oder Lieferanten
        /// </remarks>
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public Nullable<ContactType> ContactType { get; set; }
        /// <summary>
        /// Kundenart
        /// <remarks>
        /// Pflichtfeld, Privatkunde (1) oder Firmenkunde (0)
        /// </remarks>
        /// </summary>
        public short CustomerKind { get; set; }
        /// <summary>
        /// Datensatzart
        /// <remarks>
        /// Pflichtfeld
        /// </remarks>
        /// </summary>
        public Nullable<int> Location { get; set; }
        /// <summary>
        /// Kategorie
        /// </summary>
        public String Category { get; set; }
        /// <summary>
        /// Firmenname
        /// </summary>
        public String CompanyName { get; set; }
        /// <summary>
        /// Firmenname Zusatz
        /// </summary>
        public String CompanyNameAffix { get; set; }
        /// <summary>
        /// Anrede
        /// </summary>
        public String Salutation { get; set; }
        /// <summary>
        /// Titel
        /// </summary>
        public String Title { get; set; }
        /// <summary>
        /// Vorname
        /// </summary>
        public String FirstName { get; set; }
        /// <summary>
        /// Nachname
        /// </summary>
        public String LastName { get; set; }
        /// <summary>
        /// Mobil
        /// </summary>
        public String Mobile { get; set; }
        /// <summary>
        /// Telefon 1
        /// </summary>
        public String Phone1 { get; set; }
        /// <summary>
        /// Telefon 2
        /// </summary>
        public String Phone2 { get; set; }
        /// <summary>
        /// Fax
        /// </summary>
        public String Fax { get; set; }
        /// <summary>
        /// EMail
        /// </summary>
        public String EMail { get; set; }
        /// <summary>
        /// Website
        /// </summary>
        public String Website { get; set; }
        /// <summary>
        /// Strasse
        /// </summary>
        public String Street { get; set; }
        /// <summary>
        /// PLZ
        /// </summary>
        public String ZipCode { get; set; }
        /// <summary>
        /// Ort
        /// </summary>
        public String City { get; set; }
        /// <summary>
        /// Land
        /// <remarks>
        /// Falls Feld leer, wird D gesetzt
        /// </remarks>
        /// </summary>
        public String Country { get; set; }
        /// <summary>
        /// Bemerkungen
        /// </summary>
        public String Notes { get; set; }
        /// <summary>
        /// Preisliste ID
        /// <remarks>
        /// Falls Feld leer, wird 0 gesetzt
        /// </remarks>
        /// </summary>
        public Nullable<int> PriceListId { get; set; }
        /// <summary>
        /// Standard Preis Kategorie
        /// <remarks>
        /// Falls Feld leer, wird -1 (VK1) gesetzt
        /// </remarks>
        /// </summary>
        public Nullable<PriceKind> DefaultPriceKind { get; set; }
        /// <summary>
        /// Standard Zahlungsbedingung
        /// </summary>
        public Nullable<short> DefaultPayCondition { get; set; }
        /// <summary>
        /// Standard Liefermethode
        /// </summary>
        public Nullable<short> DefaultDeliveryCondition { get; set; }
        /// <summary>
        /// Standard Rabatt
        /// </summary>
        public Nullable<decimal> Discount { get; set; }
        /// <summary>
        /// Ist mehrwertsteuerfrei
        /// <remarks>
        /// Falls Feld leer, wird 0 gesetzt
        /// 0 = Nein
        /// 1 = Ja
        /// </remarks>
        /// </summary>
        public Nullable<short> VatFree { get; set; }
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
