/*
 * Holds two data shapes for employees: Employee carries the full record including login name and
 * password hash, while EmployeeMobileAccess carries only an id and the mobile-access flag.
 */
namespace Welrotix.Erp.Core.Modules.Employees.Entities
{
    public class Employee
    {
        public int Id { get; set; }
        public int UserGroupId { get; set; }
        public string Salutation { get; set; }
        public string EMail { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public bool IsActive { get; set; }
        public bool HasMobileAccess { get; set; }
        public string LoginName { get; set; }
        public string PasswordHash { get; set; }
    }

    /// <summary>
    /// A separate type, so EmployeeService updates send only Id and HasMobileAccess through their
    /// own mapping.
    /// </summary>
    public class EmployeeMobileAccess
    {
        public int Id { get; set; }
        public bool HasMobileAccess { get; set; }
    }
}
