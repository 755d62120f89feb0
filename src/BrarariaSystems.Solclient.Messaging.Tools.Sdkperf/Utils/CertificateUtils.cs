using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace BrarariaSystems.Solclient.Messaging.Tools.Sdkperf.Utils
{
    /// <summary>
    /// Utility class for certificate loading operations used across the codebase.
    /// </summary>
    public static class CertificateUtils
    {
        /// <summary>
        /// Messages include the client id only when one is given, so output stays uniform for both
        /// callers.
        /// </summary>
        private static readonly PubSubLog.Logger logger = PubSubLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Load certificates from a directory and return them as a collection.
        /// This method is used for loading trust store certificates for various SSL/TLS connections.
        /// </summary>
        /// <param name="directoryPath">The directory path containing certificate files</param>
        /// <param name="clientIdStr">Optional client IDs for logging purposes</param>
        /// <param name="contextDescription">Description for logging (e.g., "Messaging Trust Store", "Connection Trust Store")</param>
        /// <returns>A collection of loaded certificates</returns>
        public static X509Certificate2Collection LoadCertificatesFromDirectory(
            string directoryPath,
            string clientIdStr = null,
            string contextDescription = "trust store")
        {
            X509Certificate2Collection certCollection = new X509Certificate2Collection();
            
            // A null or empty path is treated as "no trust store" and yields an empty collection
            // without logging.
            if (string.IsNullOrEmpty(directoryPath))
            {
                return certCollection;
            }

            // A missing directory is only warned about; the caller gets an empty collection, not
            // an exception.
            if (!Directory.Exists(directoryPath))
            {
                if (!string.IsNullOrEmpty(clientIdStr))
                {
                    logger.Warn("CLIENT {0}: {1} directory does not exist: {2}", clientIdStr, contextDescription, directoryPath);
                }
                else
                {
                    logger.Warn("{0} directory does not exist: {1}", contextDescription, directoryPath);
                }
                return certCollection;
            }

            DirectoryInfo certDirInfo = new DirectoryInfo(directoryPath);
            
            // Only top-level files are read; subdirectories are not searched.
            foreach (FileInfo fileInfo in certDirInfo.GetFiles())
            {
                try
                {
                    X509Certificate2 certificate = new X509Certificate2(fileInfo.FullName);
                    certCollection.Add(certificate);
                }
                catch (System.Security.Cryptography.CryptographicException)
                {
                    if (!string.IsNullOrEmpty(clientIdStr))
                    {
                        logger.Info("CLIENT {0}: {1} in {2} directory was not successfully added to certificate collection.",
                                    clientIdStr, fileInfo.FullName, contextDescription);
                    }
                    else
                    {
                        logger.Info("{0} in {1} directory was not successfully added to certificate collection.",
                                    fileInfo.FullName, contextDescription);
                    }
                }
            }

            return certCollection;
        }
    }
}
