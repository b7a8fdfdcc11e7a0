using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    public class AddStoreToCollectionForm : Form
    {
        public string strStoreAddress = "";

        public void InitializeForm(ref bool bIsDemoMode, bool bIsRemote, string strPKIInitString)
        {
            throw new NotImplementedException("pki");
        }
    }
}
