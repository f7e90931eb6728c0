/*
 * Declares a two-value server location enum and connection settings exposing it alongside a
 * pooling flag.
 */
namespace Welrotix.Foundation.Data
{
    public enum DatabaseServerType
    {
        Remote = 0,
        Local = 1
    }
    public interface IDatabaseConnectionSettings
    {
        DatabaseServerType ServerType { get; set; }
        bool ActivateConnectionPooling { get; set; }
    }
}
