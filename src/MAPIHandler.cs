using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CARMAContextMenuHandler
{
    /// <summary>
    /// Hands a message to the user's mail client through Simple MAPI (MAPISendMail in MAPI32.DLL).
    /// The attachments are collected first, and the client shows the message in its own window.
    /// </summary>
    class MAPIHandler
    {
        // The Simple MAPI structures. ULONG is 32 bits wide, also in a 64-bit process.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public uint ulReserved;
            public string lpszSubject;
            public string lpszNoteText;
            public string lpszMessageType;
            public string lpszDateReceived;
            public string lpszConversationID;
            public uint flFlags;
            public IntPtr lpOriginator;
            public uint nRecipCount;
            public IntPtr lpRecips;
            public uint nFileCount;
            public IntPtr lpFiles;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public uint ulReserved;
            public uint flFlags;
            public uint nPosition;
            public string lpszPathName;
            public string lpszFileName;
            public IntPtr lpFileType;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern uint MAPISendMail(IntPtr lhSession, IntPtr ulUIParam, MapiMessage lpMessage, uint flFlags, uint ulReserved);

        private const uint MAPI_LOGON_UI = 0x00000001;
        private const uint MAPI_DIALOG = 0x00000008;
        private const uint MAPI_USER_ABORT = 1;

        private List<string> attachments = new List<string>();

        public void AddAttachment(string strAttachmentFileName)
        {
            attachments.Add(strAttachmentFileName);
        }

        /// <summary>
        /// Opens the client's window for a new message with the subject, body and attachments. The
        /// client takes each attachment's name from its path. Cancelling in the client is no error.
        /// </summary>
        public void SendMailPopup(string strSubject, string strBody)
        {
            MapiMessage message = new MapiMessage();
            message.lpszSubject = strSubject;
            message.lpszNoteText = strBody;
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            message.nFileCount = (uint)attachments.Count;
            message.lpFiles = attachments.Count > 0 ? Marshal.AllocHGlobal(size * attachments.Count) : IntPtr.Zero;
            for (int i = 0; i < attachments.Count; i++)
            {
                MapiFileDesc file = new MapiFileDesc();
                // -1: the attachment is not placed inside the body text.
                file.nPosition = UInt32.MaxValue;
                file.lpszPathName = attachments[i];
                Marshal.StructureToPtr(file, new IntPtr(message.lpFiles.ToInt64() + i * size), false);
            }
            uint result;
            try
            {
                result = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
            }
            finally
            {
                for (int i = 0; i < attachments.Count; i++)
                {
                    Marshal.DestroyStructure(new IntPtr(message.lpFiles.ToInt64() + i * size), typeof(MapiFileDesc));
                }
                if (message.lpFiles != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(message.lpFiles);
                }
            }
            if (result > MAPI_USER_ABORT)
            {
                MessageBox.Show("Не удалось передать письмо почтовой программе. Код ошибки MAPI: " + result.ToString() + ".", "Ошибка отправки по электронной почте", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
