using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    public class ProfileDeleteForm : Form
    {
        public ProfileDeleteForm(string strProfileFolder)
        {
            throw new NotImplementedException("settings");
        }

        public void FillProfileTree()
        {
            throw new NotImplementedException("settings");
        }
    }
}
