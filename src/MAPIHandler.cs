using System;

namespace CARMAContextMenuHandler
{
    class MAPIHandler
    {
        public void AddAttachment(string strAttachmentFileName)
        {
            throw new NotImplementedException("mail");
        }

        public void SendMailPopup(string strSubject, string strBody)
        {
            throw new NotImplementedException("mail");
        }
    }
}
