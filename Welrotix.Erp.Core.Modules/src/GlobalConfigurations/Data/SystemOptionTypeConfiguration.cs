/*
 * Maps SystemOption onto the SYS_OPTIONS table for Entity Framework, binding each property to an
 * upper-case column of the same name.
 */
using Welrotix.Erp.Core.Modules.GlobalConfigurations.Entities;
using System.Data.Entity.ModelConfiguration;

namespace Welrotix.Erp.Core.Modules.GlobalConfigurations.Data
{
    public class SystemOptionTypeConfiguration : EntityTypeConfiguration<SystemOption>
    {
        /// <summary>
        /// GlobalConfigurationsService also queries SYS_OPTIONS with raw SQL through the ID and
        /// OPTIONVALUE columns, so renaming those columns here must be mirrored in that query.
        /// </summary>
        public SystemOptionTypeConfiguration()
        {
            // Table
            this.ToTable("SYS_OPTIONS");
            
            // Properties
            this.Property(e => e.Id).HasColumnName("ID");
            this.Property(e => e.Location).HasColumnName("LOCATION");
            this.Property(e => e.OptionName).HasColumnName("OPTIONNAME");
            this.Property(e => e.OptionValue).HasColumnName("OPTIONVALUE");

            this.Property(e => e.GroupId).HasColumnName("GROUPID");
            this.Property(e => e.GroupName).HasColumnName("GROUPNAME");

            this.Property(e => e.DataType).HasColumnName("DATATYPE");
        }
    }
}
