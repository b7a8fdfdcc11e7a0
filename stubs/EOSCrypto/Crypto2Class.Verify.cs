using System;

namespace EOSCrypto
{
    public partial class Crypto2Class
    {
        public string Verify(string file, string spec) { throw new NotImplementedException("verify"); }
        public void ShowSign(string file, string sigFile) { throw new NotImplementedException("verify"); }
    }
}
