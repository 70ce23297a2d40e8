using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace ControlCenter.Helper.Pairing
{
    public static class CertificateProvider
    {
        private static string? _certificatesDirectory;
        private static string CertificatesDirectory => _certificatesDirectory ?? (_certificatesDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates"));

        // Obfuscation key will be replaced by build script with a random key
        [GeneratedCode("GenerateEmbeddedKey", "1.0.0.0")]
        private static readonly byte[] _obfuscationKey = new byte[16]; // placeholder
        [GeneratedCode("GenerateEmbeddedKey", "1.0.0.0")]
        private static readonly byte[] _obfuscatedIntermediateKeyData = new byte[0]; // placeholder

        private static string GetEmbeddedKey()
        {
            // Deobfuscate the key data
            byte[] deobfuscatedData = new byte[_obfuscatedIntermediateKeyData.Length];
            for (int i = 0; i < _obfuscatedIntermediateKeyData.Length; i++)
            {
                deobfuscatedData[i] = (byte)(_obfuscatedIntermediateKeyData[i] ^ _obfuscationKey[i % _obfuscationKey.Length]);
            }

            return System.Text.Encoding.UTF8.GetString(deobfuscatedData);
        }

        public static string GetIntermediateCertPem()
        {
            var certFilePath = Path.Combine(CertificatesDirectory, "intermediate.crt.pem");
            if (!File.Exists(certFilePath))
            {
                throw new FileNotFoundException("Intermediate certificate not found", certFilePath);
            }

            return File.ReadAllText(certFilePath);
        }

        public static string GetRootCertPem()
        {
            var certFilePath = Path.Combine(CertificatesDirectory, "root.crt.pem");
            if (!File.Exists(certFilePath))
            {
                throw new FileNotFoundException("Root certificate not found", certFilePath);
            }

            return File.ReadAllText(certFilePath);
        }
        
        public static string GetIntermediateKeyPem()
        {
            return GetEmbeddedKey();
        }

    }
}
