using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Scripting;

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

        /// <summary>
        /// Lists in storeTree the stores found at the location chosen in storeLocationComboBox
        /// (its items are the location names) and the address in storeAddressTextbox, and selects
        /// the one named strStoreName. Returns false, after a message, when they cannot be listed.
        /// </summary>
        public bool FillCertificateStoreTree(string strStoreName, ref TreeView storeTree, ref Button storeSearch, ref ComboBox storeLocationComboBox, ref TextBox storeAddressTextbox, ref bool bStoreWasSelected)
        {
            bStoreWasSelected = false;
            storeTree.Nodes.Clear();
            string[] stores;
            try
            {
                stores = EosPKI.GetStoreList(storeLocationComboBox.Text, storeAddressTextbox.Text);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show("Не удалось получить список хранилищ по данному адресу!\r\n Сообщение об ошибке: " + ex.Message, "Ошибка поиска хранилищ");
                return false;
            }
            foreach (string strName in stores)
            {
                TreeNode storeNode = storeTree.Nodes.Add(strName);
                if (strName == strStoreName)
                {
                    storeTree.SelectedNode = storeNode;
                    bStoreWasSelected = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the store as the current one and adds a node for each of its certificates, with
        /// the certificate id as text, the PKI status ("VALID", or "INVALID" and the reason) as Tag, its
        /// fields as children, and a child keyed "HasPrivateKey" when it has its private key. A
        /// store that cannot be set is reported by SetCurrentStore and gets no certificates. The
        /// caller's bAlreadySelected is not read.
        /// </summary>
        public void AddCertificatesToNodeCollection(TreeNodeCollection nodes, ref bool bAlreadySelected, string strFullStoreAddress)
        {
            List<string> storeList = new List<string> { strFullStoreAddress };
            if (!SetCurrentStore(ref storeList))
            {
                return;
            }
            Dictionary certificates = EosPKI.GetCertList();
            foreach (string certId in certificates.Keys())
            {
                Dictionary certificate = (Dictionary)certificates[certId];
                TreeNode certNode = nodes.Add(certId);
                certNode.Tag = certificate["Status"];
                certNode.Nodes.Add("Субъект: " + certificate["Subject"]);
                certNode.Nodes.Add("Издатель: " + certificate["Issuer"]);
                certNode.Nodes.Add("Действителен с " + ((DateTime)certificate["NotBefore"]).ToString("dd.MM.yyyy") + " по " + ((DateTime)certificate["NotAfter"]).ToString("dd.MM.yyyy"));
                if ((bool)certificate["HasPrivateKey"])
                {
                    certNode.Nodes.Add("HasPrivateKey", "Есть закрытый ключ");
                }
            }
        }
    }
}
