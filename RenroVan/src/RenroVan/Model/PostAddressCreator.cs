/*
 * Builds a full API URI from a server address and a path, adding the "api" segment and ApiVersion
 * only when the address lacks them.
 */
using System;

namespace RenroVan.Model
{
    public class PostAddressCreator
    {
        public string ApiVersion { get; set; }

        public Uri GetApiAddress(string serverAddress, string path)
        {
            ValidateGetApiAddress(serverAddress, path);
            // Both checks are plain substring tests anywhere in the address. With ApiVersion "v1",
            // address "S/" and path "/p" give "S/api/v1/p", and "S/api" gives "S/api/v1/p". An
            // address that holds "v1" but not "api" throws InvalidOperationException. ApiVersion
            // must be set, or Contains throws.
            var hasApi = serverAddress.Contains("api");
            var hasApiVersion = serverAddress.Contains(this.ApiVersion);
            if (hasApi && hasApiVersion)
            {
                return new Uri($"{serverAddress.TrimEnd('/')}/{path.TrimStart('/')}");
            }
            else if (!hasApi && hasApiVersion)
            {
                throw new InvalidOperationException(serverAddress);
            }
            else if (hasApi && !hasApiVersion)
            {
                return new Uri($"{serverAddress.TrimEnd('/')}/{this.ApiVersion}/{path.TrimStart('/')}");
            }
            else
            {
                return new Uri($"{serverAddress.TrimEnd('/')}/api/{this.ApiVersion}/{path.TrimStart('/')}");
            }
        }

        /// <summary>
        /// Null arguments raise ArgumentNullException; empty or whitespace arguments raise
        /// ArgumentException.
        /// </summary>
        private static void ValidateGetApiAddress(string serverAddress, string path)
        {
            if (serverAddress == null)
            {
                throw new ArgumentNullException("serverAddress");
            }

            if (string.IsNullOrWhiteSpace(serverAddress))
            {
                throw new ArgumentException("Parameter can not be null.", "serverAddress");
            }

            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("Parameter can not be null.", "path");
            }
        }
    }
}
