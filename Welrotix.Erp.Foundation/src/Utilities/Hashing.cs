namespace Welrotix.Erp.Foundation.Utilities
{
    /// <summary>
    /// The hashes of Welrotix.Foundation.Utilities, for the ERP code.
    /// </summary>
    public static class Hashing
    {
        public static string Md5Hash(string input)
        {
            return global::Welrotix.Foundation.Utilities.Hashing.Md5Hash(input);
        }
    }
}
