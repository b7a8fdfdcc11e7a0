using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    public class SignatureVerificationResultForm : Form
    {
        public SignatureVerificationResultForm()
        {
            throw new NotImplementedException("verify");
        }
    }
}
