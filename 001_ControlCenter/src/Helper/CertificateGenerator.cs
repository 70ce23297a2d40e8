using System;
using System.IO;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace ControlCenter.Helper
{
    /// <summary>
    /// Issues the TLS server certificate that an accessory gets during Bluetooth LE pairing, signed by
    /// the intermediate CA.
    /// </summary>
    public static class CertificateGenerator
    {
        private const string ServerSubject = "CN=Accessory";
        private static readonly TimeSpan Validity = TimeSpan.FromDays(3650);

        /// <summary>
        /// Makes a new key pair of the intermediate key's kind (P-256 for an EC key, RSA 2048
        /// otherwise) and a server certificate for it. The chain holds the server certificate, then
        /// the intermediate one.
        /// </summary>
        public static GeneratedCertificateResult GenerateServerCertificateFromPem(string intermediateCertPem, string intermediateKeyPem)
        {
            var issuerCert = ReadPem(intermediateCertPem) as X509Certificate
                ?? throw new InvalidDataException("No certificate in the intermediate certificate PEM");
            var issuerKey = ReadPem(intermediateKeyPem) switch
            {
                AsymmetricCipherKeyPair pair => pair.Private,
                AsymmetricKeyParameter { IsPrivate: true } key => key,
                _ => throw new InvalidDataException("No private key in the intermediate key PEM")
            };

            var random = new SecureRandom();
            IAsymmetricCipherKeyPairGenerator keyGenerator;
            string signatureAlgorithm;
            if (issuerKey is ECPrivateKeyParameters)
            {
                keyGenerator = new ECKeyPairGenerator();
                keyGenerator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, random));
                signatureAlgorithm = "SHA256WITHECDSA";
            }
            else
            {
                keyGenerator = new RsaKeyPairGenerator();
                keyGenerator.Init(new KeyGenerationParameters(random, 2048));
                signatureAlgorithm = "SHA256WITHRSA";
            }
            var serverKeys = keyGenerator.GenerateKeyPair();

            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.One.ShiftLeft(127), random));
            generator.SetIssuerDN(issuerCert.SubjectDN);
            generator.SetSubjectDN(new X509Name(ServerSubject));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.Add(Validity));
            generator.SetPublicKey(serverKeys.Public);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(false));
            generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
            generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
            generator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(issuerCert));
            generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(serverKeys.Public));
            var serverCert = generator.Generate(new Asn1SignatureFactory(signatureAlgorithm, issuerKey, random));

            return new GeneratedCertificateResult
            {
                ServerKeyPem = WritePem(serverKeys.Private),
                ServerChainPem = WritePem(serverCert) + WritePem(issuerCert)
            };
        }

        private static object ReadPem(string pem)
        {
            using (var reader = new StringReader(pem ?? string.Empty))
                return new PemReader(reader).ReadObject();
        }

        private static string WritePem(object value)
        {
            using (var writer = new StringWriter())
            {
                var pemWriter = new PemWriter(writer);
                pemWriter.WriteObject(value);
                pemWriter.Writer.Flush();
                return writer.ToString();
            }
        }
    }
}
