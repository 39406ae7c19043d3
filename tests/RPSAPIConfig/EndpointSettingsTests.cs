/*
 * Checks the string Crypt extension and the certificate store lookups. Crypt must return its input
 * when applied twice and change a mixed ASCII name. It must leave characters outside printable
 * ASCII where they are, and it must throw on null. The certificate test adds a known certificate
 * to the current user's personal store and removes it in finally, so the store is left as it was.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Ixdalin.Ace.ManagedDialogs.Extensions;
using PelroVia.Certificates.Helpers;
using Xunit;

namespace Ixdalin.Ace.ManagedDialogs.Tests.RPSAPIConfig
{
    public class EndpointSettingsTests
    {
        /// <summary>A self-signed test certificate (DER, base64) with the subject CN=ManagedDialogsTest.</summary>
        private const string TestCertificate = "MIIBkDCCATegAwIBAgIUQgcYYfagiXRBlugtqog7095G4A8wCgYIKoZIzj0EAwIwHTEbMBkGA1UEAwwSTWFuYWdlZERpYWxvZ3NUZXN0MCAXDTI2MTIxMzIzNDUzMloYDzIxMjYxMTE5MjM0NTMyWjAdMRswGQYDVQQDDBJNYW5hZ2VkRGlhbG9nc1Rlc3QwWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAARiG3t2EP7GEiXirn+f5KJgnYdUxhJ6gTMePcWw0C+eZV7qZBA1nuOpngyORK8++BjoqonOmw8VAJKZzxD0ZvYHo1MwUTAdBgNVHQ4EFgQUYI1AqH/7WRnhQsj0G1Du4OOrXpwwHwYDVR0jBBgwFoAUYI1AqH/7WRnhQsj0G1Du4OOrXpwwDwYDVR0TAQH/BAUwAwEB/zAKBggqhkjOPQQDAgNHADBEAiBhryuPD6F+hUOdxV2eyhW4kzq8aDEk8J7kxlXL/bMQ1gIgbGlfetnYFZkVpbYCAcwRufw+h11stPLu4OwFBRqXl3Y=";

        [Fact]
        public void CryptDecodesWhatItEncoded()
        {
            const string userName = "Operator 7, O'Neil!";

            var encoded = userName.Crypt();

            Assert.NotEqual(userName, encoded);
            // Crypt is its own inverse, so one function both encodes and decodes.
            Assert.Equal(userName, encoded.Crypt());
        }

        [Fact]
        public void CryptKeepsCharactersOutsidePrintableAsciiAndRejectsNull()
        {
            var encoded = "aüb€c".Crypt();

            // Positions 1 and 3 are the non-ASCII letters, which come through unchanged while the
            // ASCII letters around them are encoded.
            Assert.Equal('ü', encoded[1]);
            Assert.Equal('€', encoded[3]);
            Assert.Equal("aüb€c", encoded.Crypt());
            Assert.Throws<ArgumentNullException>(() => ((string)null).Crypt());
        }

        [Fact]
        public void CertificateIsFoundByItsExactThumbprintOnly()
        {
            var certificate = new X509Certificate2(Convert.FromBase64String(TestCertificate));
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // ReadWrite is needed for both Add and Remove.
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            try
            {
                Assert.True(CertificateStoreHelper.FindComputerCertificateByThumbprint(certificate.Thumbprint, StoreName.My, StoreLocation.CurrentUser));
                // The thumbprint property is upper-case hex, so the lower-case form not being
                // found shows the match is case sensitive.
                Assert.False(CertificateStoreHelper.FindComputerCertificateByThumbprint(certificate.Thumbprint.ToLowerInvariant(), StoreName.My, StoreLocation.CurrentUser));
                Assert.False(CertificateStoreHelper.FindComputerCertificate("NoSuchCertificateName", StoreName.My, StoreLocation.CurrentUser));
            }
            finally
            {
                // Runs even if an assertion fails, so the test certificate is not left in the
                // user's store.
                store.Remove(certificate);
                store.Close();
            }
        }
    }
}
