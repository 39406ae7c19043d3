/*
 * Reports whether a certificate exists in a given X509 store, found either by subject name or by
 * thumbprint, with the local machine's trusted root store as the default. Both methods open the
 * store read-only, and they log any exception and return false, so a caller sees a missing
 * certificate and a failed store access the same way.
 */
using Ixdalin.Ace.ManagedDialogs.Common;

using log4net;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace PelroVia.Certificates.Helpers
{
    public class CertificateStoreHelper
    {
        /// <summary>
        /// Searches for a certificate by name.
        /// </summary>
        /// <param name="certificateName">Name of the certificate.</param>
        public static bool FindComputerCertificate(string certificateName, StoreName storeName = StoreName.Root,
            StoreLocation storeLocation = StoreLocation.LocalMachine)
        {
            try
            {
                var store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                // The final argument true keeps only certificates that pass validation, so an
                // expired or untrusted match counts as missing; a subject-name search also matches
                // on a substring of the name.
                var certExist = store.Certificates.Find(X509FindType.FindBySubjectName, certificateName, true).Count >
                                0;
                store.Close();

                if (!certExist)
                {
                    _logger.LogWarning($"{certificateName} is missing");
                }

                return certExist;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }

            return false;
        }

        public static bool FindComputerCertificateByThumbprint(string thumbprint, StoreName storeName = StoreName.Root,
            StoreLocation storeLocation = StoreLocation.LocalMachine)
        {
            try
            {
                var store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadOnly);
                var certificate = store.Certificates.OfType<X509Certificate2>()
                    .FirstOrDefault(x => x.Thumbprint == thumbprint);
                store.Close();
                store.Dispose();
                return certificate != null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
            }

            return false;
        }

        private static readonly DialogLogger _logger = new DialogLogger(LogManager.GetLogger(typeof(CertificateStoreHelper)));
    }
}
