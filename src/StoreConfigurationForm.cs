using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    public class StoreConfigurationForm : Form
    {
        public ApplicationConfiguration localConfiguration = new ApplicationConfiguration();

        public void InitializeForm(ref bool bIsAtFirst)
        {
            throw new NotImplementedException("pki");
        }
    }
}
