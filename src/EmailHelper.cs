/*
 * Reads the email settings from an INI profile and returns them through out parameters: the path
 * of the file to attach, the To and CC addresses, the subject and the body text. The profile's
 * location depends on RunUserModeConversion. When the profile has no body text, the body is read
 * from an email.txt file instead.
 */
namespace MAPISendAttachment
{
    class EmailHelper
    {
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);


        public bool GetEmailParameters(out string strPathName, out string szRecipient, out string szCCaddress, out string szSubject, out string szMessage)
        {
            //retrieve parameters from profile
            //launch, email address to, subject, message
            string szPathToProfile = "";

            Pdf995Routines pdf995Routines = new Pdf995Routines();

            // In user mode the profile path comes from GetUserModeIniFile. Otherwise the registry
            // root from GetPdf995Path is used, and that root needs a trailing separator because
            // the relative path is appended directly.
            if( pdf995Routines.RunUserModeConversion())
            {
                szPathToProfile = pdf995Routines.GetUserModeIniFile();
            }
            else
            {
                pdf995Routines.GetPdf995Path(out szPathToProfile);
                szPathToProfile += "belmebex\\res\\belmebex.ini";
            }

            // One buffer serves every read: each call overwrites it, and ToString takes the text
            // out before the next read. The default "" turns a missing key into an empty string.
            System.Text.StringBuilder temp = new System.Text.StringBuilder(2056);

            GetPrivateProfileString("Parameters", "Launch", "", temp, 2056, szPathToProfile);
            strPathName = temp.ToString();

            GetPrivateProfileString("Parameters", "Email Subject", "", temp, 2056, szPathToProfile);
            szSubject = temp.ToString();

            GetPrivateProfileString("Parameters", "Email Recipient Address", "", temp, 2056, szPathToProfile);
            szRecipient = temp.ToString();

            GetPrivateProfileString("Parameters", "Email CC Address", "", temp, 2056, szPathToProfile);
            szCCaddress = temp.ToString();

            GetPrivateProfileString("Parameters", "Email Text", "", temp, 2056, szPathToProfile);
            szMessage = temp.ToString();

            // Only an empty Email Text value leads here; if email.txt does not exist, szMessage
            // stays empty.
            if( szMessage.Length == 0 )
            {
                string szRoot;

                pdf995Routines.GetPdf995Path(out szRoot);

                // In user mode the registry root is replaced by GetUserModeRoot; otherwise
                // GetDataFolderRoot reads Data Folder from the profile under that root.
                if( pdf995Routines.RunUserModeConversion())
                {
                    szRoot = pdf995Routines.GetUserModeRoot();
                }
                else
                {
                    szRoot = pdf995Routines.GetDataFolderRoot(szRoot);
                }

                szRoot += "belmebex\\res\\utilities\\email.txt";

                if( System.IO.File.Exists(szRoot) )
                {
                    szMessage = System.IO.File.ReadAllText(szRoot);
                }
            }

            // True is returned on every path.
            return true;
        }

    }
}
