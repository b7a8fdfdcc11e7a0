using System;

namespace CARMAContextMenuHandler
{
    class MixedOperations
    {
        public static string SignAndEncryptFile(string strFileName, string strFileName2, bool bThrowExceptions)
        {
            throw new NotImplementedException("mixed");
        }

        public static void DecryptAndVerifyFile(string strFileName, bool bThrowExceptions, bool bIgnoreExtensions)
        {
            throw new NotImplementedException("mixed");
        }
    }
}
