// Stand-in for Crypto2Class of the vendor's crypto component (EOSCrypto), doing its work through
// BouncyCastle. It finds certificates in the stores that the PKI stand-in has set current.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using EOSPKILib;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;

namespace EOSCrypto
{
    public partial class Crypto2Class
    {
        /// <summary>
        /// The certificates registered by SetCert, by id; EncryptMulty takes the user's from here.
        /// </summary>
        private readonly Dictionary<string, X509Certificate> registered = new Dictionary<string, X509Certificate>();

        /// <summary>
        /// Checks the init string, KEY="value"; pairs ("" is well-formed). Returns "DONE", or a
        /// text holding "ERROR".
        /// </summary>
        public string Init(string initString)
        {
            if (!Regex.IsMatch(initString ?? "", "^\\s*(\\w+\\s*=\\s*\"[^\"]*\"\\s*;\\s*)*$"))
            {
                return "ERROR: malformed init string";
            }
            return "DONE";
        }

        /// <summary>
        /// As Init, but throws a COMException on failure.
        /// </summary>
        public void Init2(string initString)
        {
            string result = Init(initString);
            if (result.IndexOf("ERROR") != -1)
            {
                throw new COMException(result);
            }
        }

        /// <summary>
        /// "DONE" when the component has a public method of this name, else a text holding "ERROR".
        /// </summary>
        public string CanDo(string operation)
        {
            if (GetType().GetMethods().Any(m => m.Name == operation))
            {
                return "DONE";
            }
            return "ERROR: unsupported operation " + operation;
        }

        /// <summary>
        /// Registers the certificate in this file under the id.
        /// </summary>
        public void SetCert(string certFile, string certId)
        {
            try
            {
                registered[certId] = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(certFile));
            }
            catch (Exception exc) when (!(exc is COMException))
            {
                throw new COMException(exc.Message);
            }
            if (registered[certId] == null)
            {
                throw new COMException("ERROR: no certificate in " + certFile);
            }
        }

        /// <summary>
        /// Turns the file, in place, into a CMS enveloped container (AES-256) for the recipients
        /// {recipientsCount, recipientCertId1..N} of the current stores and the user's own
        /// certificate, as DER or, when base64 is not 0, as Base64 text.
        /// </summary>
        public void EncryptMulty(string file, string userCertId, Scripting.Dictionary recipients, int base64)
        {
            List<string> ids = new List<string>();
            for (int i = 1; i <= Convert.ToInt32(recipients["recipientsCount"]); i++)
            {
                ids.Add((string)recipients["recipientCertId" + i]);
            }
            ids.Add(userCertId);
            CmsEnvelopedDataGenerator generator = new CmsEnvelopedDataGenerator();
            foreach (string id in ids.Distinct())
            {
                X509Certificate certificate;
                if (!registered.TryGetValue(id, out certificate))
                {
                    StoredCertificate stored = CertificateStores.Find(id);
                    if (stored == null)
                    {
                        throw new COMException("ERROR: certificate " + id + " is not in the current stores");
                    }
                    certificate = stored.Certificate;
                }
                generator.AddKeyTransRecipient(certificate);
            }
            try
            {
                CmsEnvelopedData container = generator.Generate(new CmsProcessableByteArray(File.ReadAllBytes(file)), CmsEnvelopedGenerator.Aes256Cbc);
                WriteContainer(file, container.ContentInfo.GetDerEncoded(), base64);
            }
            catch (Exception exc) when (!(exc is COMException))
            {
                throw new COMException(exc.Message);
            }
        }

        /// <summary>
        /// Turns the container file, in place, back into the document, with the private key of
        /// this certificate of the current stores.
        /// </summary>
        public void Decrypt2(string file, string userCertId)
        {
            StoredCertificate stored = CertificateStores.Find(userCertId);
            if (stored == null || stored.PrivateKey == null)
            {
                throw new COMException("ERROR: no private key of certificate " + userCertId + " in the current stores");
            }
            RecipientInformation recipient = Recipients(file).FirstOrDefault(r => r.RecipientID.Match(stored.Certificate));
            if (recipient == null)
            {
                throw new COMException("ERROR: certificate " + userCertId + " is not a recipient of the container");
            }
            try
            {
                File.WriteAllBytes(file, recipient.GetContent(stored.PrivateKey));
            }
            catch (Exception exc) when (!(exc is COMException))
            {
                throw new COMException(exc.Message);
            }
        }

        /// <summary>
        /// The recipients of the container that the current stores hold:
        /// {recipientsCount, recipientCertId1..N}, as EncryptMulty takes them.
        /// </summary>
        public Scripting.Dictionary GetRecipients(string file)
        {
            List<RecipientInformation> recipients = Recipients(file);
            Scripting.Dictionary result = new Scripting.DictionaryClass();
            int count = 0;
            foreach (string folder in CertificateStores.Current.Where(Directory.Exists))
            {
                foreach (StoredCertificate stored in CertificateStores.Read(folder))
                {
                    if (recipients.Any(r => r.RecipientID.Match(stored.Certificate)) && !result.Items().Contains(stored.Id))
                    {
                        result.Add("recipientCertId" + (++count), stored.Id);
                    }
                }
            }
            result.Add("recipientsCount", count);
            return result;
        }

        private static List<RecipientInformation> Recipients(string file)
        {
            try
            {
                return new CmsEnvelopedData(ReadContainer(file)).GetRecipientInfos().GetRecipients().ToList();
            }
            catch (Exception exc)
            {
                throw new COMException("ERROR: not an encrypted container: " + exc.Message);
            }
        }

        /// <summary>
        /// The DER bytes of a CMS file, which is either DER or its Base64 text.
        /// </summary>
        internal static byte[] ReadContainer(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            if (data.Length > 0 && data[0] == 0x30)
            {
                return data;
            }
            string text = Encoding.ASCII.GetString(data);
            if (text.Contains("-----BEGIN"))
            {
                text = string.Join("", Array.FindAll(text.Split('\n'), line => !line.StartsWith("-----")));
            }
            return Convert.FromBase64String(text.Trim());
        }

        /// <summary>
        /// Writes a CMS structure as DER, or as Base64 text when base64 is not 0.
        /// </summary>
        internal static void WriteContainer(string file, byte[] der, int base64)
        {
            if (base64 != 0)
            {
                File.WriteAllText(file, Convert.ToBase64String(der, Base64FormattingOptions.InsertLineBreaks), Encoding.ASCII);
            }
            else
            {
                File.WriteAllBytes(file, der);
            }
        }
    }
}
