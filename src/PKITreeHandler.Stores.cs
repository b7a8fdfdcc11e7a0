using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    partial class PKITreeHandler
    {
        /// <summary>
        /// The profile type a wizard lists its profiles and certificates for.
        /// </summary>
        public enum SearchExpression
        {
            SearchForSignature = 0,
            SearchForEncryption = 1,
            SearchForDecryption = 2
        }

        /// <summary>
        /// Node levels of the certificate trees: stores at the root, their certificates below.
        /// </summary>
        public enum TreeLevels
        {
            STORE = 0,
            CERTIFICATE = 1
        }

        public bool FillCertificateStoreTree(string strStoreName, ref TreeView storeTree, ref Button storeSearch, ref ComboBox storeLocationComboBox, ref TextBox storeAddressTextbox, ref bool bStoreWasSelected)
        {
            throw new NotImplementedException("pki");
        }

        public void AddCertificatesToNodeCollection(TreeNodeCollection nodes, ref bool bAlreadySelected, string strFullStoreAddress)
        {
            throw new NotImplementedException("pki");
        }
    }
}
