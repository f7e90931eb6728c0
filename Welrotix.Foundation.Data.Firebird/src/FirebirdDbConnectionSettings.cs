namespace Welrotix.Foundation.Data.Firebird
{
    /// <summary>
    /// Where a Firebird server runs.
    /// </summary>
    public enum FirebirdDbServerType
    {
        Standard = 0,
        Embedded = 1
    }

    /// <summary>
    /// Settings from which FirebirdConnectionStringBuilder builds a connection string.
    /// </summary>
    public class FirebirdDbConnectionSettings
    {
        public string ServerIp { get; set; }
        public string ServerPort { get; set; }
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string DatabaseCompletePath { get; set; }
        public bool ActivateConnectionPooling { get; set; }
        public FirebirdDbServerType ServerType { get; set; }
    }
}
