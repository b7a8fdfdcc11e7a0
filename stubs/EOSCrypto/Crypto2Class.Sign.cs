// Signing calls of the stand-in for Crypto2Class of the vendor's crypto component (EOSCrypto): CMS
// signatures (SHA-256) made with BouncyCastle, with the certificate and private key that
// CertificateStores finds in the stores the PKI stand-in has set current.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EOSPKILib;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace EOSCrypto
{
    public partial class Crypto2Class
    {
        /// <summary>
        /// Signs file with the certificate userCertId and writes the signature to sigFile:
        /// attached (holding the file) when attached is not 0, Base64 text when base64 is not 0.
        /// </summary>
        public void Sign(string file, string sigFile, string userCertId, int attached, int base64)
        {
            CmsSignedDataGenerator generator = SignerGenerator(userCertId, new List<X509Certificate>());
            WriteContainer(sigFile, generator.Generate(new CmsProcessableByteArray(File.ReadAllBytes(file)), attached != 0).GetEncoded(), base64);
        }

        /// <summary>
        /// Adds a parallel signature of userCertId after the signers of the signature file
        /// sigFile, which is rewritten in its own format. file is the signed document; it may be ""
        /// for an attached signature.
        /// </summary>
        public void AddSign(string sigFile, string file, string userCertId)
        {
            CmsSignedData signature = new CmsSignedData(ReadContainer(sigFile));
            CmsProcessable content = signature.SignedContent;
            if (content == null)
            {
                if (file == "")
                {
                    throw new COMException("ERROR: the signed file of the detached signature is not given");
                }
                content = new CmsProcessableByteArray(File.ReadAllBytes(file));
            }
            List<X509Certificate> certificates = signature.GetCertificates().EnumerateMatches(null).ToList();
            CmsSignedDataGenerator generator = SignerGenerator(userCertId, certificates);
            Rewrite(sigFile, signature, signature.GetSignerInfos().GetSigners().Concat(generator.Generate(content, false).GetSignerInfos().GetSigners()), certificates);
        }

        /// <summary>
        /// Countersigns with userCertId the signature at signIndex of the signature file sigFile,
        /// which is rewritten in its own format. Signatures count from 0 as Verify reports them:
        /// a signer, its countersigners (each followed by its own), the next signer.
        /// </summary>
        public void CoSign(string sigFile, int signIndex, string userCertId)
        {
            CmsSignedData signature = new CmsSignedData(ReadContainer(sigFile));
            List<X509Certificate> certificates = signature.GetCertificates().EnumerateMatches(null).ToList();
            CmsSignedDataGenerator generator = SignerGenerator(userCertId, certificates);
            int index = signIndex;
            List<SignerInformation> signers = CounterSign(signature.GetSignerInfos(), generator, ref index);
            if (signIndex < 0 || index >= 0)
            {
                throw new COMException("ERROR: the signature file has no signature " + signIndex);
            }
            Rewrite(sigFile, signature, signers, certificates);
        }

        private static void Rewrite(string sigFile, CmsSignedData signature, IEnumerable<SignerInformation> signers, List<X509Certificate> certificates)
        {
            signature = CmsSignedData.ReplaceSigners(signature, new SignerInformationStore(signers));
            signature = CmsSignedData.ReplaceCertificatesAndCrls(signature, CollectionUtilities.CreateStore(certificates), signature.GetCrls());
            WriteContainer(sigFile, signature.GetEncoded(), File.ReadAllBytes(sigFile)[0] == 0x30 ? 0 : 1);
        }

        /// <summary>
        /// The signers with a countersignature added to the one that index counts down to; index
        /// ends below 0 once it is found.
        /// </summary>
        private static List<SignerInformation> CounterSign(SignerInformationStore signers, CmsSignedDataGenerator generator, ref int index)
        {
            List<SignerInformation> result = new List<SignerInformation>();
            foreach (SignerInformation signer in signers.GetSigners())
            {
                SignerInformation current = signer;
                if (index-- == 0)
                {
                    current = SignerInformation.AddCounterSigners(signer, generator.GenerateCounterSigners(signer));
                }
                else if (index >= 0)
                {
                    List<SignerInformation> counterSigners = CounterSign(signer.GetCounterSignatures(), generator, ref index);
                    if (index < 0)
                    {
                        // The countersigned one is below this signer, whose countersignatures are
                        // replaced by the changed ones.
                        current = SignerInformation.AddCounterSigners(SignerInformation.ReplaceUnsignedAttributes(signer, signer.UnsignedAttributes.Remove(CmsAttributes.CounterSignature)), new SignerInformationStore(counterSigners));
                    }
                }
                result.Add(current);
            }
            return result;
        }

        /// <summary>
        /// A generator with the signer userCertId and the certificates, to which the signer's is
        /// added when they lack it.
        /// </summary>
        private static CmsSignedDataGenerator SignerGenerator(string userCertId, List<X509Certificate> certificates)
        {
            StoredCertificate signer = CertificateStores.Find(userCertId);
            if (signer == null || signer.PrivateKey == null)
            {
                throw new COMException("ERROR: NEED the certificate " + userCertId + " with its private key");
            }
            if (!certificates.Contains(signer.Certificate))
            {
                certificates.Add(signer.Certificate);
            }
            CmsSignedDataGenerator generator = new CmsSignedDataGenerator();
            generator.AddSigner(signer.PrivateKey, signer.Certificate, CmsSignedGenerator.DigestSha256);
            generator.AddCertificates(CollectionUtilities.CreateStore(certificates));
            return generator;
        }
    }
}
