// Stand-in for Crypto2Class of the vendor's crypto component (EOSCrypto), doing its work through
// BouncyCastle. It finds certificates in the stores that the PKI stand-in has set current.
using System;
using System.IO;
using System.Text;
using Scripting;

namespace EOSCrypto
{
    public partial class Crypto2Class
    {
        public string Init(string initString) { throw new NotImplementedException("crypto"); }
        public void Init2(string initString) { throw new NotImplementedException("crypto"); }
        public string CanDo(string operation) { throw new NotImplementedException("crypto"); }
        public void SetCert(string certFile, string certId) { throw new NotImplementedException("crypto"); }
        public void EncryptMulty(string file, string userCertId, Dictionary recipients, int base64) { throw new NotImplementedException("crypto"); }
        public void Decrypt2(string file, string userCertId) { throw new NotImplementedException("crypto"); }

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
