namespace Welrotix.Erp.Foundation.Enums
{
    /// <summary>
    /// Keys of the settings file section SystemConstants.ConfigSectionName.
    /// </summary>
    public enum ApiOptions
    {
        ToolCloudRelayTokenId,
        ToolCloudRelayAuthKey
    }
}
