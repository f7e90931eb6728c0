namespace Welrotix.Erp.Foundation.Enums
{
    /// <summary>
    /// Kind of a BAS_CUSTOMERS row (column CONTACTTYPE, SMALLINT).
    /// </summary>
    public enum ContactType : short
    {
        Customer = 0,
        Suitor = 5
    }
}
