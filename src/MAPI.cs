/*
 * Collects recipients and attachments in two lists, then builds one MapiMessage on SendMailPopup
 * or SendMailDirect. Both lists are copied into unmanaged arrays, passed to MAPISendMail, and
 * freed once the call returns. The lists keep their entries after a send, so a later send on the
 * same instance carries them again. The two send methods differ only in whether MAPI_DIALOG is
 * passed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SendFileTo
{
    /// <summary>
    /// Collects attachments and recipients in the order they are added, then hands them to the
    /// mail client in one Simple MAPI message.
    /// </summary>
    class MAPI
    {
        [DllImport("MAPI32.DLL")]
        static extern int MAPISendMail(IntPtr sess, IntPtr hwnd, MapiMessage message, int flg, int rsv);

        /// <summary>
        /// MAPI_LOGON_UI lets MAPI show a logon prompt when it needs a session; MAPI_DIALOG makes
        /// it open the compose window instead of sending at once.
        /// </summary>
        const int MAPI_LOGON_UI = 0x00000001;
        const int MAPI_DIALOG = 0x00000008;

        /// <summary>
        /// Recipient classes as defined by Simple MAPI, stored in MapiRecipDesc.recipClass.
        /// </summary>
        const int MAPI_TO = 1;
        const int MAPI_CC = 2;
        const int MAPI_BCC = 3;

        List<MapiRecipDesc> m_recipients = new List<MapiRecipDesc>();
        List<MapiFileDesc> m_attachments = new List<MapiFileDesc>();

        public void AddAttachment(string strAttachmentFileName)
        {
            MapiFileDesc attachment = new MapiFileDesc();

            // -1 tells MAPI not to place the attachment at a character position in the body text.
            attachment.position = -1;
            attachment.path = strAttachmentFileName;

            m_attachments.Add(attachment);
        }

        public void AddRecipientTo(string email)
        {
            AddRecipient(email, MAPI_TO);
        }

        public void AddRecipientCC(string email)
        {
            AddRecipient(email, MAPI_CC);
        }

        public void AddRecipientBCC(string email)
        {
            AddRecipient(email, MAPI_BCC);
        }

        /// <summary>
        /// Opens the mail client's compose window with the message filled in.
        /// </summary>
        public int SendMailPopup(string strSubject, string strBody)
        {
            return SendMail(strSubject, strBody, MAPI_LOGON_UI | MAPI_DIALOG);
        }

        /// <summary>
        /// Sends the message without showing a window.
        /// </summary>
        public int SendMailDirect(string strSubject, string strBody)
        {
            return SendMail(strSubject, strBody, MAPI_LOGON_UI);
        }

        void AddRecipient(string email, int howTo)
        {
            MapiRecipDesc recipient = new MapiRecipDesc();

            recipient.recipClass = howTo;
            // Only the display name is filled and address stays null, leaving MAPI to resolve the
            // string.
            recipient.name = email;

            m_recipients.Add(recipient);
        }

        int SendMail(string strSubject, string strBody, int how)
        {
            MapiMessage msg = new MapiMessage();

            msg.subject = strSubject;
            msg.noteText = strBody;

            msg.recipCount = m_recipients.Count;
            // An empty list gives a null pointer together with a count of 0.
            msg.recips = ToUnmanaged(m_recipients);

            msg.fileCount = m_attachments.Count;
            msg.files = ToUnmanaged(m_attachments);

            // Both pointer blocks must stay allocated until this call returns, since MAPI reads
            // them during the call; the class-typed msg is marshaled as a pointer to its fields,
            // and no session or parent window is passed.
            int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, msg, how, 0);

            // FreeUnmanaged first releases the ANSI strings that StructureToPtr allocated for each
            // entry, and only then frees the block itself.
            FreeUnmanaged<MapiRecipDesc>(msg.recips, msg.recipCount);
            FreeUnmanaged<MapiFileDesc>(msg.files, msg.fileCount);

            return error;
        }

        // Lays the structures out one after another in a block that MAPI reads as an array.
        static IntPtr ToUnmanaged<T>(List<T> items)
        {
            if (items.Count == 0)
                return IntPtr.Zero;

            // Example: MapiRecipDesc marshals to 24 bytes in a 32-bit process, so three recipients
            // take 72 bytes at offsets 0, 24 and 48; in a 64-bit process wider pointers and
            // padding make it 40.
            int size = Marshal.SizeOf(typeof(T));

            IntPtr block = Marshal.AllocHGlobal(size * items.Count);

            for (int i = 0; i < items.Count; i++)
            {
                // fDeleteOld is false because the fresh block holds no earlier strings to release;
                // ToInt64 keeps the offset arithmetic correct for 64-bit addresses.
                Marshal.StructureToPtr(items[i], new IntPtr(block.ToInt64() + i * size), false);
            }

            return block;
        }

        static void FreeUnmanaged<T>(IntPtr block, int count)
        {
            // Matches ToUnmanaged returning IntPtr.Zero for an empty list.
            if (block == IntPtr.Zero)
                return;

            int size = Marshal.SizeOf(typeof(T));

            for (int i = 0; i < count; i++)
            {
                Marshal.DestroyStructure(new IntPtr(block.ToInt64() + i * size), typeof(T));
            }

            Marshal.FreeHGlobal(block);
        }
    }

    /// <summary>
    /// Field order and types must match the native message layout, since MAPI reads it by offset;
    /// strings are marshaled as ANSI.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    class MapiMessage
    {
        public int reserved;
        public string subject;
        public string noteText;
        public string messageType;
        public string dateReceived;
        public string conversationID;
        public int flags;
        public IntPtr originator;
        public int recipCount;
        public IntPtr recips;
        public int fileCount;
        public IntPtr files;
    }

    /// <summary>
    /// Mirrors the native recipient descriptor; its marshaled size is the stride ToUnmanaged and
    /// FreeUnmanaged step by.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    class MapiRecipDesc
    {
        public int reserved;
        public int recipClass;
        public string name;
        public string address;
        public int eIDSize;
        public IntPtr entryID;
    }

    /// <summary>
    /// Mirrors the native file descriptor; AddAttachment leaves name null, so the name is taken
    /// from the path.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    class MapiFileDesc
    {
        public int reserved;
        public int flags;
        public int position;
        public string path;
        public string name;
        public IntPtr type;
    }
}
