using System;
using System.Linq;
using Welrotix.Erp.Foundation.Entities;

namespace Welrotix.Erp.Foundation.Constants
{
    public static class SecurityConstants
    {
        /// <summary>
        /// A user right's claim type is this prefix plus the right's name.
        /// </summary>
        public const string ClaimTypePrefix = "Welrotix.Erp.UserRight.";

        /// <summary>
        /// JWT issuer, audience, signing key and access token lifetime, from the settings file.
        /// </summary>
        public static readonly string TokenIssuer = Settings.Get("Security", "TokenIssuer");
        public static readonly string TokenAudience = Settings.Get("Security", "TokenAudience");
        public static readonly string TokenSigningKey = Settings.Get("Security", "TokenSigningKey");
        public static readonly double TokenLifetimeInMilliseconds = TimeSpan.FromMinutes(Settings.GetInt("Security", "TokenLifetimeMinutes")).TotalMilliseconds;

        /// <summary>
        /// The ToolCloud clients; each is a name in [ToolCloud] Clients with its Id and Secret.
        /// </summary>
        public static readonly ToolCloudClient[] Clients = Settings.Get("ToolCloud", "Clients")
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(name => name.Trim())
            .Select(name => new ToolCloudClient
            {
                Name = name,
                Id = Settings.Get("ToolCloud", name + ".Id"),
                Secret = Settings.Get("ToolCloud", name + ".Secret")
            })
            .ToArray();
        public static readonly string WindowsClientName = Settings.Get("ToolCloud", "WindowsClientName");

        /// <summary>
        /// The relay is reached over plain http on this machine.
        /// </summary>
        public const bool RequireSsl = false;

        /// <summary>
        /// Query key of the relay token in the Socket.IO handshake.
        /// </summary>
        public const string AuthParameterName = "AuthToken";

        public const string WelrotixContentType = "application/vnd.welrotix+json";
        public const string WelrotixCompressedContentType = "application/vnd.welrotix.gzip+json";
    }
}
