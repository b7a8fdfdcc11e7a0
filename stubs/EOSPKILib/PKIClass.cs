// Stand-in for PKIClass of the vendor's PKI component (EOSPKILib).
using System;
using Scripting;

namespace EOSPKILib
{
    public class PKIClass
    {
        public void Init(string initString) { throw new NotImplementedException("pki"); }
        public void CanDo(string operation) { throw new NotImplementedException("pki"); }
        public void ShowCert2(string certId) { throw new NotImplementedException("pki"); }
        public void SetCurrentStore(Dictionary store) { throw new NotImplementedException("pki"); }
        public void GetCert(string certId, string outFile) { throw new NotImplementedException("pki"); }
    }
}
