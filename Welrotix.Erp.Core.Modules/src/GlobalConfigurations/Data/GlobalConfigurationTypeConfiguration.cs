/*
 * Maps the GlobalConfiguration value object onto V_DERP_SYSTEMOPTIONS for Entity Framework, names
 * every mapped column explicitly and leaves SwissRounding out of the mapping.
 */
using System.Data.Entity.ModelConfiguration;
using Welrotix.Erp.Core.Modules.GlobalConfigurations.ValueObjects;

namespace Welrotix.Erp.Core.Modules.GlobalConfigurations.Data
{
    public class GlobalConfigurationTypeConfiguration : EntityTypeConfiguration<GlobalConfiguration>
    {
        public GlobalConfigurationTypeConfiguration()
        {
            ToTable("V_DERP_SYSTEMOPTIONS");

            // Entity Framework needs a key to track rows, so rows sharing the same DatabaseVersion
            // would be treated as one entity.
            HasKey(e => e.DatabaseVersion);

            Property(e => e.DatabaseVersion).HasColumnName("DATABASEVERSION");
            Property(e => e.CurrencyCode).HasColumnName("CURRENCYCODE");
            Property(e => e.CurrencyFormatShort).HasColumnName("CURRENCYFORMATSHORT");
            Property(e => e.CurrencyFormatLong).HasColumnName("CURRENCYFORMATLONG");
            Property(e => e.SwitchPriceKind).HasColumnName("SWITCHPRICEKIND");
            Property(e => e.DefaultPriceKind).HasColumnName("DEFAULTPRICEKIND");
            Property(e => e.DefaultRoundingKind).HasColumnName("DEFAULTROUNDINGKIND");
            Property(e => e.VatCode1).HasColumnName("VATCODE1");
            Property(e => e.VatCode2).HasColumnName("VATCODE2");
            Property(e => e.DefaultVatCode).HasColumnName("DEFAULTVATCODE");
            Property(e => e.DecimalPlaceCount).HasColumnName("DECIMALPLACECOUNT");
            // Because it is ignored, Entity Framework expects no column for it and never reads or
            // writes it.
            Ignore(e => e.SwissRounding);
        }
    }
}
