/*
 * Wraps calls to a remote REST service whose base address comes from the APOLLO_API_ENDPOINT
 * environment variable, falling back to a built-in address. Each method builds its own RestClient
 * with no timeout, sends the SecretKey header, parses the body as ResponseModel and succeeds only
 * when the HTTP call succeeded and isValid is set. RegisterUser and ResendLicenseKey generate a
 * license key locally, send it, and hand it back only on success, so the caller keeps the same key
 * the service stored. Failures come back as false or null results instead of exceptions.
 */
using RestSharp;
using System;
using System.Threading.Tasks;
using System.Text.Json;
using Titan_Core.Models.Dto;

namespace Titan_Core.Helpers
{
    public static class ApolloHelper
    {
        /// <summary>
        /// Static readonly, so the environment variable is read once when the class is first used;
        /// changing it later in the process has no effect.
        /// </summary>
        private static readonly string APOLLO_API_ENDPOINT = Environment.GetEnvironmentVariable("APOLLO_API_ENDPOINT") ?? "https://apollo.example";
        /// <summary>
        /// Sent as the SecretKey header on every request made by this class.
        /// </summary>
        private static readonly string APOLLO_API_ENDPOINT_SECRET_KEY = "SECRET_KEY_PLACEHOLDER";

        /// <summary>
        /// Returns (success, user id, license key). Success needs a successful HTTP call, isValid
        /// set and an id above zero; a valid response with id 0 still counts as failure, and every
        /// failure returns (false, 0, null).
        /// </summary>
        public static async Task<Tuple<bool, int, string>> RegisterUser(
            string organizationName,
            string firstName,
            string lastName,
            string email,
            string mobileNumber)
        {
            // Runs before the try block, so an exception from key generation or decryption reaches
            // the caller instead of becoming a false tuple.
            var expiryLicenseKey = UtilitySettingHelper.GenerateExpiryLicenseKey(12);
            // The expiry date sent to the service is read back out of the key just generated; it
            // is nullable and a null is sent as is.
            DateTime? expiryDate = UtilitySettingHelper.DecryptExpiryLicenseKey(expiryLicenseKey);

            try
            {
                // With an infinite timeout the await lasts until the server answers or the
                // connection fails.
                var options = new RestClientOptions(APOLLO_API_ENDPOINT)
                {
                    Timeout = System.Threading.Timeout.InfiniteTimeSpan
                };

                // A new client per call, disposed when the method returns.
                using var client = new RestClient(options);

                var apiRequest = new RestRequest("/api/CalreLorUser/AddUser", Method.Post);
                apiRequest.AddHeader("SecretKey", APOLLO_API_ENDPOINT_SECRET_KEY);
                apiRequest.AddHeader("Content-Type", "application/json");

                // An anonymous type takes its member names from the variables, so renaming a
                // parameter renames the JSON field the service receives.
                var jsonData = new
                {
                    organizationName,
                    firstName,
                    lastName,
                    email,
                    mobileNumber,
                    expiryLicenseKey,
                    expiryDate = expiryDate
                };

                apiRequest.AddJsonBody(jsonData);
                // RestSharp reports HTTP error statuses and transport failures through
                // IsSuccessful, which is why the result is checked rather than relying on the
                // catch block.
                var response = await client.ExecuteAsync(apiRequest);

                if (response.IsSuccessful)
                {
                    // With default options System.Text.Json matches property names
                    // case-sensitively, so ResponseModel's names must match the service's JSON
                    // keys exactly; a null body throws and ends in the catch block.
                    var responseData = JsonSerializer.Deserialize<ResponseModel>(response.Content);

                    if (responseData != null && responseData.isValid && responseData.id > 0)
                    {
                        var userId = responseData.id;
                        return new Tuple<bool, int, string>(true, userId, expiryLicenseKey);
                    }
                }
                return new Tuple<bool, int, string>(false, 0, null);
            }
            catch (Exception ex)
            {
                // Logs the message and only the first inner exception's message, not the stack
                // trace.
                Console.WriteLine("Error in _RegisterUserInApollo: " + ex.Message);
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner Exception: " + ex.InnerException.Message);
                }
                return new Tuple<bool, int, string>(false, 0, null);
            }
        }

        /// <summary>
        /// Sends the key and expiry date exactly as the caller supplies them; nothing is generated
        /// here, and only isValid is checked, not the id.
        /// </summary>
        public static async Task<bool> UpdateUser(
            int userId,
            string organizationName,
            string firstName,
            string lastName,
            string email,
            string mobileNumber,
            string expiryLicenseKey,
            DateTime? expiryDate)
        {
            try
            {
                var options = new RestClientOptions(APOLLO_API_ENDPOINT)
                {
                    Timeout = System.Threading.Timeout.InfiniteTimeSpan
                };

                using var client = new RestClient(options);

                var apiRequest = new RestRequest("/api/CalreLorUser/UpdateUser", Method.Post);
                apiRequest.AddHeader("SecretKey", APOLLO_API_ENDPOINT_SECRET_KEY);
                apiRequest.AddHeader("Content-Type", "application/json");

                // userId is included so the service can identify the record being changed.
                var jsonData = new
                {
                    userId,
                    organizationName,
                    firstName,
                    lastName,
                    email,
                    mobileNumber,
                    expiryLicenseKey,
                    expiryDate
                };

                apiRequest.AddJsonBody(jsonData);
                var response = await client.ExecuteAsync(apiRequest);

                if (response.IsSuccessful)
                {
                    var responseData = JsonSerializer.Deserialize<ResponseModel>(response.Content);

                    if (responseData != null && responseData.isValid)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in _RegisterUserInApollo: " + ex.Message);
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner Exception: " + ex.InnerException.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns (success, new key). Unlike RegisterUser, the key is generated inside the try
        /// block, so a generation failure also yields (false, null). The type value is passed
        /// through to the service without being read here.
        /// </summary>
        public static async Task<Tuple<bool,string>> ResendLicenseKey(
            int userId,
            string organizationName,
            string firstName,
            string lastName,
            string email,
            string mobileNumber,
            int type = 0
        )
        {
            try
            {
                var expiryLicenseKey = UtilitySettingHelper.GenerateExpiryLicenseKey(12); // 12 months
                DateTime? expiryDate = UtilitySettingHelper.DecryptExpiryLicenseKey(expiryLicenseKey);

                var options = new RestClientOptions(APOLLO_API_ENDPOINT)
                {
                    Timeout = System.Threading.Timeout.InfiniteTimeSpan
                };

                using var client = new RestClient(options);

                var apiRequest = new RestRequest("/api/CalreLorUser/SendLicenseKey", Method.Post);
                apiRequest.AddHeader("SecretKey", APOLLO_API_ENDPOINT_SECRET_KEY);
                apiRequest.AddHeader("Content-Type", "application/json");

                var jsonData = new
                {
                    userId,
                    organizationName,
                    firstName,
                    lastName,
                    email,
                    mobileNumber,
                    expiryLicenseKey,
                    expiryDate,
                    type
                };

                apiRequest.AddJsonBody(jsonData);
                var response = await client.ExecuteAsync(apiRequest);

                if (response.IsSuccessful)
                {
                    var responseData = JsonSerializer.Deserialize<ResponseModel>(response.Content);
                    if (responseData != null && responseData.isValid)
                    {
                        return new Tuple<bool, string>(true, expiryLicenseKey);
                    }
                }
                return new Tuple<bool, string>(false, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in ResendLicenseKeyInApollo: " + ex.Message);
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner Exception: " + ex.InnerException.Message);
                }
                return new Tuple<bool, string>(false, null);
            }
        }
        /// <summary>
        /// Sends a GET with no body and returns the shieldWebUtilityPath entry from the response's
        /// data, or null when the call fails, isValid is false, the entry is missing or anything
        /// throws.
        /// </summary>
        public static async Task<string?> GetTitanUtilityUpgradeURL()
        {
            try
            {
                var options = new RestClientOptions(APOLLO_API_ENDPOINT)
                {
                    Timeout = System.Threading.Timeout.InfiniteTimeSpan
                };

                using var client = new RestClient(options);

                var apiRequest = new RestRequest("/api/CalreLorUser/GetAutoUpgradeFileDetail", Method.Get);
                apiRequest.AddHeader("SecretKey", APOLLO_API_ENDPOINT_SECRET_KEY);
                apiRequest.AddHeader("Content-Type", "application/json");

                var response = await client.ExecuteAsync(apiRequest);

                if (response.IsSuccessful)
                {
                    var responseData = JsonSerializer.Deserialize<ResponseModel>(response.Content);
                    if (responseData != null && responseData.isValid)
                    {
                        // data is turned into text and parsed again as a flat string-to-string
                        // map; a null data or a non-string value throws, and the bare catch turns
                        // that into null.
                        var fileDetails = JsonSerializer.Deserialize<Dictionary<string, string>>(responseData.data.ToString());
                        if (fileDetails != null && fileDetails.TryGetValue("shieldWebUtilityPath", out var uri))
                        {
                            return uri;
                        }

                    }
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

    }
}
