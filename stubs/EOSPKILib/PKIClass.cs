// Stand-in for PKIClass of the vendor's PKI component (EOSPKILib). Its stores are the folders of
// CertificateStores below the root that the init string names (STORE_ROOT="...";); the stores it
// sets current are the ones the crypto stand-in then uses, as the real components share their
// service. Failures are COMExceptions, as the component's are.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Scripting;

namespace EOSPKILib
{
    public class PKIClass
    {
        // None of them is E_FAIL, which the program reads as demo mode.
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int E_NOTFOUND = unchecked((int)0x80070002);
        private const int E_NOTINITIALIZED = unchecked((int)0x800401F0);
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int CRYPT_E_NOT_FOUND = unchecked((int)0x80092004);

        /// <summary>
        /// Takes an init string of KEY="value"; pairs; STORE_ROOT must name an existing folder.
        /// Other keys (CLIENT_ID) are accepted and not used.
        /// </summary>
        public void Init(string initString)
        {
            Match match = Regex.Match(initString, "^\\s*(?:(\\w+)=\"([^\"]*)\";\\s*)*$");
            if (!match.Success)
            {
                throw new COMException("Malformed init string: " + initString, E_INVALIDARG);
            }
            string root = null;
            for (int i = 0; i < match.Groups[1].Captures.Count; i++)
            {
                if (match.Groups[1].Captures[i].Value == "STORE_ROOT")
                {
                    root = match.Groups[2].Captures[i].Value;
                }
            }
            if (root == null || !Directory.Exists(root))
            {
                throw new COMException("Store root not found: " + root, E_NOTFOUND);
            }
            CertificateStores.Root = root;
        }

        /// <summary>
        /// Throws when the component has no operation of this name.
        /// </summary>
        public void CanDo(string operation)
        {
            if (GetType().GetMethod(operation) == null)
            {
                throw new COMException("Operation not supported: " + operation, E_NOTIMPL);
            }
        }

        /// <summary>
        /// Makes the store StoreLocation:StoreAddress\StoreName and the AdditionalStores
        /// (Count, AdditionalStore1..N, each with the same keys) the current stores.
        /// </summary>
        public void SetCurrentStore(Dictionary store)
        {
            List<string> folders = new List<string> { StoreFolder(store) };
            Dictionary additional = (Dictionary)store["AdditionalStores"];
            if (additional != null)
            {
                for (int i = 1; i <= (int)additional["Count"]; i++)
                {
                    folders.Add(StoreFolder((Dictionary)additional["AdditionalStore" + i]));
                }
            }
            CertificateStores.Current = folders;
        }

        /// <summary>
        /// The names of the stores at this location and address.
        /// </summary>
        public string[] GetStoreList(string storeLocation, string storeAddress)
        {
            CheckInit();
            string folder = CertificateStores.Folder(storeLocation, storeAddress, "");
            if (!Directory.Exists(folder))
            {
                return new string[0];
            }
            return Directory.GetDirectories(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// The certificates of the current stores: id to its fields (see Fields). A certificate
        /// in several stores is listed once, with its private key if one store has it.
        /// </summary>
        public Dictionary GetCertList()
        {
            Dictionary result = new DictionaryClass();
            foreach (IGrouping<string, StoredCertificate> same in CertificateStores.Current.Where(Directory.Exists).SelectMany(CertificateStores.Read).GroupBy(c => c.Id))
            {
                result.Add(same.Key, Fields(same.OrderBy(c => c.PrivateKey == null).First()));
            }
            return result;
        }

        /// <summary>
        /// Shows the certificate's fields in a window.
        /// </summary>
        public void ShowCert2(string certId)
        {
            Dictionary fields = Fields(Need(certId));
            using (Form window = new Form())
            {
                window.Text = "Certificate " + certId;
                window.ClientSize = new Size(460, 160);
                window.StartPosition = FormStartPosition.CenterScreen;
                window.ShowIcon = false;
                window.MinimizeBox = false;
                window.MaximizeBox = false;
                Label text = new Label();
                text.Dock = DockStyle.Fill;
                text.Padding = new Padding(10);
                text.Text = string.Join("\r\n", fields.Keys().Select(key => key + ": " + fields[key]));
                window.Controls.Add(text);
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Writes the certificate (DER) to outFile.
        /// </summary>
        public void GetCert(string certId, string outFile)
        {
            File.WriteAllBytes(outFile, Need(certId).Certificate.GetEncoded());
        }

        private static StoredCertificate Need(string certId)
        {
            StoredCertificate certificate = CertificateStores.Find(certId);
            if (certificate == null)
            {
                throw new COMException("NEED certificate " + certId + ": not in the current stores", CRYPT_E_NOT_FOUND);
            }
            return certificate;
        }

        private static void CheckInit()
        {
            if (CertificateStores.Root == null)
            {
                throw new COMException("Not initialized", E_NOTINITIALIZED);
            }
        }

        private static string StoreFolder(Dictionary store)
        {
            CheckInit();
            string folder = CertificateStores.Folder((string)store["StoreLocation"], (string)store["StoreAddress"], (string)store["StoreName"]);
            if (!Directory.Exists(folder))
            {
                throw new COMException("Store not found: " + store["StoreLocation"] + ":" + store["StoreAddress"] + "\\" + store["StoreName"], E_NOTFOUND);
            }
            return folder;
        }

        /// <summary>
        /// Status is "VALID" or "INVALID &lt;reason&gt;", from the certificate's dates.
        /// </summary>
        private static Dictionary Fields(StoredCertificate certificate)
        {
            DateTime now = DateTime.UtcNow;
            string status = "VALID";
            if (now < certificate.Certificate.NotBefore)
            {
                status = "INVALID not valid before " + certificate.Certificate.NotBefore.ToString("yyyy-MM-dd");
            }
            else if (now > certificate.Certificate.NotAfter)
            {
                status = "INVALID expired on " + certificate.Certificate.NotAfter.ToString("yyyy-MM-dd");
            }
            Dictionary fields = new DictionaryClass();
            fields.Add("Subject", certificate.Certificate.SubjectDN.ToString());
            fields.Add("Issuer", certificate.Certificate.IssuerDN.ToString());
            fields.Add("SerialNumber", certificate.Certificate.SerialNumber.ToString(16).ToUpperInvariant());
            fields.Add("NotBefore", certificate.Certificate.NotBefore);
            fields.Add("NotAfter", certificate.Certificate.NotAfter);
            fields.Add("Status", status);
            fields.Add("HasPrivateKey", certificate.PrivateKey != null);
            return fields;
        }
    }
}
