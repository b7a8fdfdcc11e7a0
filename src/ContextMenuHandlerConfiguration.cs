using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    public class ContextMenuHandlerConfiguration : Form
    {
        public ApplicationConfiguration CurrentConfiguration = new ApplicationConfiguration();

        public ContextMenuHandlerConfiguration()
        {
            throw new NotImplementedException("settings");
        }
    }
}
