/*
 * Configures two Entity Framework mappings over employee data. Employee reads every mapped column
 * from V_DERP_EMPLOYEES, while EmployeeMobileAccess maps only the id and mobile-access flag onto
 * BAS_EMPLOYEES. Updates of EmployeeMobileAccess are sent to the SP_DERP_EMPLOYEES_U stored
 * procedure instead of a generated UPDATE statement, with its inputs named by the parameter names
 * set here. Both types declare Id as their key.
 */
using Welrotix.Erp.Core.Modules.Employees.Entities;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.ModelConfiguration;

namespace Welrotix.Erp.Core.Modules.Employees.Data
{
    public class EmployeeTypeConfiguration : EntityTypeConfiguration<Employee>
    {
        public EmployeeTypeConfiguration()
        {
            ToTable("V_DERP_EMPLOYEES");
            HasKey(employee => employee.Id);

            Property(employee => employee.Id).HasColumnName("ID");
            Property(employee => employee.UserGroupId).HasColumnName("USERGROUP");
            Property(employee => employee.Salutation).HasColumnName("SALUTATION");
            Property(employee => employee.EMail).HasColumnName("EMAIL");
            Property(employee => employee.Department).HasColumnName("DEPARTMENT");
            Property(employee => employee.Title).HasColumnName("TITLE");
            // FirstName and LastName come from NAME1 and NAME2, so these column names do not
            // follow the property names.
            Property(employee => employee.FirstName).HasColumnName("NAME1");
            Property(employee => employee.LastName).HasColumnName("NAME2");
            Property(employee => employee.Street).HasColumnName("STREET");
            Property(employee => employee.City).HasColumnName("CITY");
            Property(employee => employee.ZipCode).HasColumnName("ZIPCODE");
            Property(employee => employee.Country).HasColumnName("COUNTRY");
            Property(employee => employee.IsActive).HasColumnName("ISACTIVE");
            Property(employee => employee.HasMobileAccess).HasColumnName("MOBILEACCESS");
            Property(employee => employee.LoginName).HasColumnName("LOGIN");
            // PasswordHash is loaded with every Employee read, including the lookups done by
            // EmployeeService.FindByLoginName.
            Property(employee => employee.PasswordHash).HasColumnName("PASSHASH");            
        }
    }

    public class EmployeeMobileAccessTypeConfiguration : EntityTypeConfiguration<EmployeeMobileAccess>
    {
        public EmployeeMobileAccessTypeConfiguration()
        {
            // A different table from the Employee mapping; with only two properties mapped, reads
            // and updates through this type touch just ID and MOBILEACCESS.
            ToTable("BAS_EMPLOYEES");
            HasKey(e => e.Id);

            // parameterNames
            Property(e => e.Id).HasColumnName("ID").HasParameterName("E_ID");
            // Entity Framework binds E_ID and E_MOBILEACCESS by name when calling the update
            // procedure, so they must match that procedure's declared parameters.
            Property(e => e.HasMobileAccess).HasColumnName("MOBILEACCESS").HasParameterName("E_MOBILEACCESS");

            // use stored procedure for updates, they will be executed with the defined parameter names as input variables
            MapToStoredProcedures(sp => { sp.Update(update => update.HasName("SP_DERP_EMPLOYEES_U")); });
        }
    }
}
