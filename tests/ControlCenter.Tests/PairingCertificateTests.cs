/*
 * Checks CertificateGenerator.GenerateServerCertificateFromPem with a self-signed P-256
 * intermediate that the first test builds in memory. The test hands the intermediate's certificate
 * and key over as PEM text. It then parses the returned chain and key PEM and checks the chain
 * order, the signature, the issuer name and that the key matches the certificate. The second test
 * expects an exception for empty PEM input. ToPem and ReadAll do the PEM conversion in each
 * direction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ControlCenter.Helper;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace ControlCenter.Tests
{
    public class PairingCertificateTests
    {
        [Fact]
        public void ServerCertificate_IsSignedByTheIntermediateAndMatchesItsKey()
        {
            var random = new SecureRandom();
            var keyGenerator = new ECKeyPairGenerator();
            // Keys on the secp256r1 (P-256) curve, using the same SecureRandom that later feeds
            // the signature factory.
            keyGenerator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, random));
            var caKeys = keyGenerator.GenerateKeyPair();
            var caGenerator = new X509V3CertificateGenerator();
            caGenerator.SetSerialNumber(BigInteger.One);
            caGenerator.SetIssuerDN(new X509Name("CN=Test Intermediate"));
            caGenerator.SetSubjectDN(new X509Name("CN=Test Intermediate"));
            caGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            caGenerator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            caGenerator.SetPublicKey(caKeys.Public);
            // A critical basic constraint marks the certificate as a CA, so it may act as an
            // issuer; issuer and subject are the same name because it signs itself.
            caGenerator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            // Signed with its own private key; SHA256WITHECDSA fits the EC key.
            var caCert = caGenerator.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", caKeys.Private, random));

            var result = CertificateGenerator.GenerateServerCertificateFromPem(ToPem(caCert), ToPem(caKeys.Private));

            var chain = ReadAll(result.ServerChainPem);
            // Chain order: the new server certificate first, then the intermediate that signed it.
            Assert.Equal(2, chain.Count);
            var serverCert = Assert.IsType<X509Certificate>(chain[0]);
            Assert.Equal(caCert, chain[1]);
            // Verify throws if the signature does not check against the intermediate's public key,
            // and that fails the test.
            serverCert.Verify(caCert.GetPublicKey());
            Assert.Equal(caCert.SubjectDN, serverCert.IssuerDN);
            // PemReader reads an EC private key PEM as a whole key pair, so its public half can be
            // compared with the certificate's key.
            var serverKeys = Assert.IsType<AsymmetricCipherKeyPair>(ReadAll(result.ServerKeyPem)[0]);
            Assert.Equal(serverCert.GetPublicKey(), serverKeys.Public);
        }

        [Fact]
        public void MissingIntermediateKey_Throws()
        {
            // The embedded key stays a placeholder until a build script fills it: an empty PEM.
            Assert.ThrowsAny<Exception>(() => CertificateGenerator.GenerateServerCertificateFromPem("", ""));
        }

        private static string ToPem(object value)
        {
            using var writer = new StringWriter();
            var pemWriter = new PemWriter(writer);
            pemWriter.WriteObject(value);
            // Flush moves the PEM text into the StringWriter before it is read out.
            pemWriter.Writer.Flush();
            return writer.ToString();
        }

        private static List<object> ReadAll(string pem)
        {
            var reader = new PemReader(new StringReader(pem));
            var objects = new List<object>();
            // ReadObject returns null at the end of the text, which ends the loop, so empty input
            // gives an empty list.
            for (var o = reader.ReadObject(); o != null; o = reader.ReadObject())
                objects.Add(o);
            return objects;
        }
    }
}
