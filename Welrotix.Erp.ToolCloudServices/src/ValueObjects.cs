/*
 * Plain data types for this project. RefreshToken mirrors the snake_case JSON of the token
 * endpoint that GetToken reads. RelayConnectionStatus is built by GetConnectionStatus.
 * ToolCloudCredentials holds the pair stored in the INI file.
 */
using System.Net.Http;

namespace Welrotix.Erp.ToolCloudServices
{
    namespace ValueObjects
    {
        public class RefreshToken
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public long expires_in { get; set; }
            public string refresh_token { get; set; }
        }

        public class RelayConnectionStatus
        {
            public bool Connected { get; set; }
            public bool HasCredentials { get; set; }
        }

        public class ToolCloudCredentials
        {
            public string CompanyId { get; set; }
            public string RefreshToken { get; set; }
        }
    }
}
