namespace Welrotix.Erp.Foundation.Entities
{
    /// <summary>
    /// A client registered at ToolCloud; Id and Secret authenticate it at the token endpoint.
    /// </summary>
    public class ToolCloudClient
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Secret { get; set; }
    }
}
