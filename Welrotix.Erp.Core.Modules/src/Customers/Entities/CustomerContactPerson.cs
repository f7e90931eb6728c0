/*
 * Customer-specific subtype of ContactPerson that adds no members of its own.
 */
using Welrotix.Erp.Core.Modules.Contacts.Entities;

namespace Welrotix.Erp.Core.Modules.Customers.Entities
{
    public class CustomerContactPerson : ContactPerson
    {
    }
}
