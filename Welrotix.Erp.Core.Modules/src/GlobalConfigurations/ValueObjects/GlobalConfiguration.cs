/*
 * Company-wide settings returned by GlobalConfigurationsService.Read, with their string fields
 * re-encoded after loading.
 */
using Welrotix.Erp.Core.Modules.System.Enums;

namespace Welrotix.Erp.Core.Modules.GlobalConfigurations.ValueObjects
{
    public class GlobalConfiguration
    {
        public string DatabaseVersion { get; set; }

        public string CurrencyCode { get; set; }

        public string CurrencyFormatShort { get; set; }

        public string CurrencyFormatLong { get; set; }

        public PriceKind DefaultPriceKind { get; set; }

        public int SwitchPriceKind { get; set; }

        public RoundingKind DefaultRoundingKind { get; set; }

        /// <summary>
        /// Overwritten from the SYS_OPTIONS row with ID 60 when that value parses as a boolean;
        /// otherwise it keeps whatever the data context loaded.
        /// </summary>
        public bool SwissRounding { get; set; }

        public decimal VatCode1 { get; set; }

        public decimal VatCode2 { get; set; }

        public int DefaultVatCode { get; set; }

        public int DecimalPlaceCount { get; set; }
    }
}
