using System;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    public class SignForm : Form
    {
        public string strResultFileName = "";
        public bool AttachedSignatureWasMade = false;

        public SignForm(string strFileName, string strFileName2, bool bHideBlockAttachedCheckbox, bool bThrowOuterExceptions)
        {
        }

        public bool InitializeMaster(string strSelectedProfileName, int iSignMode, bool bSilentMode, bool bForceAttached, bool bForceBase64, int resultFolderMode)
        {
            throw new NotImplementedException("sign");
        }
    }
}
