// Part of the stand-in for the vendor's PKI and crypto components: the certificate-store service
// that both share. A store is a folder below the root that the PKI init string names
// (STORE_ROOT="..."); a certificate is a .cer file, one with its private key a .pfx or .p12 file
// without a password. A certificate's id is its subject's common name and its serial number,
// "Alice #A1".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

namespace EOSPKILib
{
    public class StoredCertificate
    {
        public string Id;
        public X509Certificate Certificate;
        /// <summary>
        /// Null for a certificate without its private key.
        /// </summary>
        public AsymmetricKeyParameter PrivateKey;
    }

    public static class CertificateStores
    {
        /// <summary>
        /// The root folder of the stores, set by PKIClass.Init.
        /// </summary>
        public static string Root;

        /// <summary>
        /// The folders of the current stores, set by PKIClass.SetCurrentStore; the crypto
        /// component finds its certificates there.
        /// </summary>
        public static List<string> Current = new List<string>();

        /// <summary>
        /// The folder of the store at location:address\name below the root.
        /// </summary>
        public static string Folder(string location, string address, string name)
        {
            string folder = Path.Combine(Root, location.ToLowerInvariant());
            foreach (string part in (address + "\\" + name).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folder = Path.Combine(folder, part);
            }
            return folder;
        }

        public static string IdOf(X509Certificate certificate)
        {
            string name = certificate.SubjectDN.GetValueList(X509Name.CN).FirstOrDefault() ?? certificate.SubjectDN.ToString();
            return name + " #" + certificate.SerialNumber.ToString(16).ToUpperInvariant();
        }

        /// <summary>
        /// Every certificate of the store in this folder.
        /// </summary>
        public static List<StoredCertificate> Read(string folder)
        {
            List<StoredCertificate> result = new List<StoredCertificate>();
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension == ".cer")
                {
                    X509Certificate certificate = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(file));
                    result.Add(new StoredCertificate { Id = IdOf(certificate), Certificate = certificate });
                }
                else if (extension == ".pfx" || extension == ".p12")
                {
                    Pkcs12Store store = new Pkcs12StoreBuilder().Build();
                    using (FileStream stream = File.OpenRead(file))
                    {
                        store.Load(stream, new char[0]);
                    }
                    foreach (string alias in store.Aliases.Where(store.IsKeyEntry))
                    {
                        X509Certificate certificate = store.GetCertificate(alias).Certificate;
                        result.Add(new StoredCertificate { Id = IdOf(certificate), Certificate = certificate, PrivateKey = store.GetKey(alias).Key });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The certificate of this id in the current stores, the one with a private key first;
        /// null when they lack it.
        /// </summary>
        public static StoredCertificate Find(string id)
        {
            return Current.Where(Directory.Exists).SelectMany(Read).Where(c => c.Id == id).OrderBy(c => c.PrivateKey == null).FirstOrDefault();
        }
    }
}
