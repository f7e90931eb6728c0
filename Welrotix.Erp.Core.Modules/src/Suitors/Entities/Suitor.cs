/*
 * Declares Suitor and SuitorContactPerson as empty subclasses, so they carry exactly the members
 * of Contact and ContactPerson.
 */
using Welrotix.Erp.Core.Modules.Contacts.Entities;
using Welrotix.Erp.Foundation.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Welrotix.Erp.Core.Modules.Suitors.Entities
{
    public class Suitor : Contact
    {
    }

    public class SuitorContactPerson : ContactPerson
    {
    }
}
