/*
 * One row of the options table: a named string value with its location, group and integer
 * data-type code, re-encoded by the service after loading.
 */
namespace Welrotix.Erp.Core.Modules.GlobalConfigurations.Entities
{
    public class SystemOption
    {
        public int Id { get; set; }

        public int Location { get; set; }

        public string OptionName { get; set; }

        public string OptionValue { get; set; }

        public int GroupId { get; set; }

        public string GroupName { get; set; }

        public int DataType { get; set; }
    }
}
