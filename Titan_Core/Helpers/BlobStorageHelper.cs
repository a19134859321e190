/*
 * Downloads one blob from an Azure Blob Storage container whose URL, with its SAS token, is
 * fetched from ApolloHelper.GetTitanUtilityUpgradeURL on every call. DownloadAsync builds a
 * container client from that URL, checks that the blob exists, then buffers the whole blob in a
 * MemoryStream. Every failure returns Stream.Null instead of throwing, so callers must treat that
 * value as the failure signal rather than relying on length alone, since an empty blob also gives
 * length 0.
 */
using Azure.Storage.Blobs;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Titan_Core.Helpers
{
    public static class BlobStorageHelper
    {
        // Get the container client directly from ApolloHelper URL
        private static async Task<BlobContainerClient> GetDirectContainerClient()
        {
            // Get the direct URL from ApolloHelper
            string containerUrl = await ApolloHelper.GetTitanUtilityUpgradeURL();

            // A null or empty URL gives a null client; a malformed non-empty URL throws from new
            // Uri, which the catch in DownloadAsync turns into Stream.Null.
            if (string.IsNullOrEmpty(containerUrl))
            {
                return null;
            }

            // The URL already includes the SAS token, so we can create the client directly
            return new BlobContainerClient(new Uri(containerUrl));
        }

        public static async Task<Stream> DownloadAsync(string blobPath)
        {
            try
            {
                Console.WriteLine($"BlobStorageHelper: Downloading blob at path: {blobPath}");

                var containerClient = await GetDirectContainerClient();

                if (containerClient == null)
                {
                    Console.WriteLine("BlobStorageHelper: Failed to create BlobContainerClient.");
                    return Stream.Null;
                }

                var blobClient = containerClient.GetBlobClient(blobPath);
                // GetLeftPart(UriPartial.Path) drops the query string, keeping the SAS token out
                // of the console log.
                Console.WriteLine($"BlobStorageHelper: Blob URI: {blobClient.Uri.GetLeftPart(UriPartial.Path)}");

                // A separate request made before downloading; a missing blob returns Stream.Null
                // instead of raising a not-found error.
                if (!await blobClient.ExistsAsync())
                {
                    Console.WriteLine($"BlobStorageHelper: Blob does not exist at path: {blobPath}");
                    return Stream.Null;
                }

                Console.WriteLine("BlobStorageHelper: Blob exists, starting download...");
                // The network content is copied fully into memory before the response is disposed
                // at method exit, so the returned stream does not depend on the connection.
                using var downloadInfo = (await blobClient.DownloadAsync()).Value;
                var memoryStream = new MemoryStream();

                await downloadInfo.Content.CopyToAsync(memoryStream);

                // Rewound so the caller reads from the first byte; the caller owns the returned
                // MemoryStream and should dispose it.
                memoryStream.Position = 0;
                Console.WriteLine($"BlobStorageHelper: Download complete, size: {memoryStream.Length} bytes");
                return memoryStream;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"BlobStorageHelper Error downloading blob '{blobPath}': {ex.Message}");
                Console.WriteLine($"BlobStorageHelper Stack trace: {ex.StackTrace}");
                return Stream.Null;
            }
        }
    }
}
