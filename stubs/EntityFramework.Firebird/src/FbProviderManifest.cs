// Stands in for the EntityFramework.Firebird package's provider manifest: the Firebird 3 store
// types for the CLR types the entities map (ProviderManifest.xml) and the mapping both ways.
using System;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Xml;

namespace EntityFramework.Firebird
{
    internal class FbProviderManifest : DbXmlEnabledProviderManifest
    {
        public const string Token = "3";

        // ISO8859_1 stores one byte per character, so a VARCHAR holds up to 32765 characters.
        const int maxVarcharLength = 32765;

        public FbProviderManifest()
            : base(XmlReader.Create(typeof(FbProviderManifest).Assembly.GetManifestResourceStream("EntityFramework.Firebird.ProviderManifest.xml")))
        {
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every information type throws here, whereas the EntityFramework.Firebird package
            // returns the store schema definition and mapping for the requested type.
            throw new NotSupportedException(informationType);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var primitiveType = (PrimitiveType)edmType.EdmType;
            Facet facet;
            switch (primitiveType.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Boolean: return storeType("boolean");
                case PrimitiveTypeKind.Int16: return storeType("smallint");
                case PrimitiveTypeKind.Int32: return storeType("int");
                case PrimitiveTypeKind.Int64: return storeType("bigint");
                case PrimitiveTypeKind.DateTime: return storeType("timestamp");
                case PrimitiveTypeKind.Binary: return storeType("blob");
                case PrimitiveTypeKind.Decimal:
                    byte precision = 18, scale = 4;
                    if (edmType.Facets.TryGetValue(PrecisionFacetName, false, out facet) && facet.Value is byte p) precision = p;
                    if (edmType.Facets.TryGetValue(ScaleFacetName, false, out facet) && facet.Value is byte s) scale = s;
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["decimal"], precision, scale);
                case PrimitiveTypeKind.String:
                    int maxLength = maxVarcharLength;
                    if (edmType.Facets.TryGetValue(MaxLengthFacetName, false, out facet) && facet.Value is int m && m < maxVarcharLength) maxLength = m;
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], false, false, maxLength);
            }
            // Other kinds, such as Double, Guid or Time, throw here, whereas the package maps them
            // to Firebird store types.
            throw new NotSupportedException(primitiveType.PrimitiveTypeKind.ToString());
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edmType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            Facet facet;
            switch (edmType.PrimitiveTypeKind)
            {
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(edmType,
                        (byte)storeType.Facets[PrecisionFacetName].Value, (byte)storeType.Facets[ScaleFacetName].Value);
                case PrimitiveTypeKind.String:
                    return storeType.Facets.TryGetValue(MaxLengthFacetName, false, out facet) && facet.Value is int maxLength
                        ? TypeUsage.CreateStringTypeUsage(edmType, false, false, maxLength)
                        : TypeUsage.CreateStringTypeUsage(edmType, false, false);
            }
            return TypeUsage.CreateDefaultTypeUsage(edmType);
        }

        TypeUsage storeType(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[name]);
        }
    }
}
