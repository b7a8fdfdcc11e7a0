/*
 * Builds the test certificate stores once per test process in a temporary template folder, then
 * copies them into the folder of each test that asks for them. Write makes each certificate
 * self-signed with a fresh 1024-bit RSA key, saving the certificate alone as .cer and the
 * certificate with its key as .pfx. Configure then saves settings that point the PKI root and both
 * store lists at the copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace CARMAContextMenuHandler.Tests
{
    /// <summary>
    /// Certificate stores for the tests, as the README describes them: below the root, sscu\My
    /// holds Alice, Bob and the expired Old with their private keys (.pfx), sscu\AddressBook the
    /// certificates of Alice, Bob and Carol (.cer). Configure saves settings that use them.
    /// </summary>
    public static class Stores
    {
        /// <summary>
        /// Each id is the text under which the wizard tree lists a certificate, as Pick uses it;
        /// the part after # is the serial passed to Write.
        /// </summary>
        public const string Alice = "Alice #A1", Bob = "Bob #B2", Carol = "Carol #C3", Old = "Old #D4";

        /// <summary>
        /// Made by the static initializer on first use of Stores and copied by every later
        /// Configure call.
        /// </summary>
        private static readonly string template = Make();

        private static string Make()
        {
            string root = Path.Combine(Path.GetTempPath(), "carma-stores-" + Guid.NewGuid().ToString("N"));
            string my = Path.Combine(root, "sscu", "My"), book = Path.Combine(root, "sscu", "AddressBook");
            Directory.CreateDirectory(my);
            Directory.CreateDirectory(book);
            // Valid from a day ago for two years, so these are current; Old started three years
            // ago and expired a year ago.
            Write("Alice", "A1", DateTime.UtcNow.AddDays(-1), my, book);
            Write("Bob", "B2", DateTime.UtcNow.AddDays(-1), my, book);
            // Carol gets only a .cer in AddressBook, and Old only a .pfx in My.
            Write("Carol", "C3", DateTime.UtcNow.AddDays(-1), null, book);
            Write("Old", "D4", DateTime.UtcNow.AddYears(-3), my, null);
            return root;
        }

        private static void Write(string name, string serial, DateTime from, string pfxFolder, string cerFolder)
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            // The serial is parsed as hex, so A1 becomes 161.
            generator.SetSerialNumber(new BigInteger(serial, 16));
            // Issuer and subject are the same name, and the certificate is signed with its own
            // key.
            generator.SetIssuerDN(new X509Name("CN=" + name));
            generator.SetSubjectDN(new X509Name("CN=" + name));
            generator.SetNotBefore(from);
            generator.SetNotAfter(from.AddYears(2));
            generator.SetPublicKey(pair.Public);
            X509Certificate certificate = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            if (cerFolder != null)
            {
                File.WriteAllBytes(Path.Combine(cerFolder, name + ".cer"), certificate.GetEncoded());
            }
            if (pfxFolder != null)
            {
                Pkcs12Store store = new Pkcs12StoreBuilder().Build();
                store.SetKeyEntry(name, new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(certificate) });
                using (FileStream file = File.Create(Path.Combine(pfxFolder, name + ".pfx")))
                {
                    // Saved with an empty password.
                    store.Save(file, new char[0], new SecureRandom());
                }
            }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                // Copies the files, then recurses into each subfolder; File.Copy throws if the
                // target file already exists.
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(from))
            {
                Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
            }
        }

        /// <summary>
        /// Copies the stores into the test's folder and saves settings that use them, with the
        /// profile folder beside them. Returns the saved settings.
        /// </summary>
        public static ApplicationConfiguration Configure(Ui ui)
        {
            Copy(template, Path.Combine(ui.Folder, "stores"));
            ApplicationConfiguration conf = new ApplicationConfiguration();
            conf.ProfileFolder = Path.Combine(ui.Folder, "profiles");
            // The stores root is the copied folder, quoted inside the init string; the store lists
            // name sscu:My and sscu:AddressBook, the two folders Make creates under the root.
            conf.PKIInitString = "STORE_ROOT=\"" + Path.Combine(ui.Folder, "stores") + "\";";
            conf.UserStoreAddressList = new List<string> { "sscu:My" };
            conf.EncryptStoreAddressList = new List<string> { "sscu:AddressBook" };
            conf.SaveCurrentConfiguration();
            return conf;
        }
    }
}
