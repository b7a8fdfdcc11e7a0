using System;

namespace CARMAContextMenuHandler
{
    public partial class DecryptionForm
    {
        bool FillCertificatesTreeFromRecepientsList ()
        {
            throw new NotImplementedException("crypto");
        }
    }
}
