/*
 * Builds one MAPI email and sends it. EmailHelper supplies the first attachment, the To and CC
 * addresses, the subject and the body. Main then reads numbered attachment, recipient, CC and BCC
 * keys from the same profile and passes them all to SendFileTo.MAPI. A final profile key chooses
 * between showing the compose window and sending directly.
 */
using System;
using System.Linq;
using System.Text;

namespace MAPISendAttachment
{
    static class Program
    {
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);



        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string strPathName, szRecipient, szCCaddress, szSubject, szMessage;

            Pdf995Routines pdf995Routines = new Pdf995Routines();

            System.Text.StringBuilder temp = new System.Text.StringBuilder(2056);

            //retrieve parameters from profile
            //launch, email address to, subject, message
            EmailHelper emailHelper = new EmailHelper();

            emailHelper.GetEmailParameters(out strPathName, out szRecipient, out szCCaddress, out szSubject, out szMessage);

            // This repeats EmailHelper's profile lookup, because GetEmailParameters does not
            // return the path. The two lookups must stay the same, or the numbered keys would come
            // from a different file than the main settings.
            string szPathToProfile = "";

            if( pdf995Routines.RunUserModeConversion())
            {
                szPathToProfile = pdf995Routines.GetUserModeIniFile();
            }
            else
            {
                pdf995Routines.GetPdf995Path(out szPathToProfile);
                szPathToProfile += "belmebex\\res\\belmebex.ini";
            }

            //check and see if we have multiple attachments
            SendFileTo.MAPI mapi = new SendFileTo.MAPI();

            // The Launch value from the profile becomes the first attachment, ahead of any
            // numbered ones.
            mapi.AddAttachment(strPathName);

            //first we can attach up to 20 files
            int i;

            // Keys are numbered from 0 and read until the first missing or empty one. For example,
            // if keys 0 and 1 exist but 2 does not, key 3 is never read. The bound allows keys 0
            // to 18, which with the Launch file gives 20 attachments.
            for(i = 0; i < 19; i++)
            {
                string tag = "Additional Email Attachment " + i;

                GetPrivateProfileString("Parameters", tag, "", temp, 2056, szPathToProfile);

                strPathName = temp.ToString();

                if(strPathName.Length <= 0)
                    break;

                mapi.AddAttachment(strPathName);
            }

            // This follows the same stop-at-first-gap rule, with up to 100 keys numbered 0 to 99.
            for(i = 0; i < 100; i++)
            {
                string tag = "Additional Email Recipient " + i;

                GetPrivateProfileString("Parameters", tag, "", temp, 2056, szPathToProfile);

                string szAdditionalRecipient = temp.ToString();

                if(szAdditionalRecipient.Length <= 0)
                    break;

                mapi.AddRecipientTo(szAdditionalRecipient);
            }

            for(i = 0; i < 100; i++)
            {
                string tag = "Additional Email CC " + i;

                GetPrivateProfileString("Parameters", tag, "", temp, 2056, szPathToProfile);

                string szAdditionalCC = temp.ToString();

                if(szAdditionalCC.Length <= 0)
                    break;

                mapi.AddRecipientCC(szAdditionalCC); 
            }

            // The single BCC address is added before the numbered BCC keys, and only when it is
            // not empty.
            GetPrivateProfileString("Parameters", "Email BCC Address", "", temp, 2056, szPathToProfile);

            string bccaddress = temp.ToString();

            if(bccaddress.Length > 0)
            {
                mapi.AddRecipientBCC(bccaddress);
            }

            for(i = 0; i < 100; i++)
            {
                string tag = "Additional Email BCC " + i;

                GetPrivateProfileString("Parameters", tag, "", temp, 2056, szPathToProfile);

                bccaddress = temp.ToString();

                if(bccaddress.Length <= 0)
                    break;

                mapi.AddRecipientBCC(bccaddress); 
            }


            // The main To and CC addresses are added after the numbered ones, and only when longer
            // than two characters, so a value such as "ab" is skipped.
            if(szRecipient.Length > 2)
                mapi.AddRecipientTo(szRecipient);

            if(szCCaddress.Length > 2)
                mapi.AddRecipientCC(szCCaddress);

            // The default "0" means a missing key opens the compose window, and so does text that
            // is not a whole number.
            GetPrivateProfileString("Parameters", "Send Email Direct", "0", temp, 2056, szPathToProfile);

            int val;
            // Any nonzero number, such as "1" or "-1", leads to a direct send.
            int.TryParse(temp.ToString(), out val);
                
            // Send to popup always?        		
            if (val == 0)
            {
                
                mapi.SendMailPopup(szSubject, szMessage);
            }
            else
            {
                
                mapi.SendMailDirect(szSubject, szMessage);
            }
        }
    }
}
