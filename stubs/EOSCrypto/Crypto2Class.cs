// Stand-in for Crypto2Class of the vendor's crypto component (EOSCrypto).
using System;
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
    }
}
