using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MAPISendAttachment
{
    class Pdf995Routines
    {
        string szDataFolder = "";
        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        internal static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, System.Text.StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// User mode needs both INI files to agree. The machine file must have "User Mode" set to
        /// something other than "0", and the per-user file must not set it to "0". A missing
        /// per-user value defaults to "1", which means enabled.
        /// </summary>
        public bool RunUserModeConversion()
        {
            string szRoot = "";

            GetPdf995Path(out szRoot);

            szRoot += "belmebex\\res\\belmebex.ini";

            StringBuilder temp = new StringBuilder(2056);

            GetPrivateProfileString("Parameters", "User Mode", "0", temp, 2056, szRoot);

            String mode = temp.ToString();

            // The machine default is "0", so a missing key or INI file turns user mode off.
            if( mode == "0" )
            {
                return false;
            }

            StringBuilder temp2 = new StringBuilder(2056);

            GetPrivateProfileString("Parameters", "User Mode", "1", temp2, 2056, GetUserModeIniFile());

            mode = temp2.ToString();

            if( mode == "0" )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns "c:" when the key is missing, cannot be opened or has no "Path" value. Callers
        /// append "belmebex\\..." directly, so a stored path needs a trailing separator.
        /// </summary>
        public void GetPdf995Path(out string szRoot)
        {
            //read the registry for the 
			//Belmebex path
            szRoot = "c:";

            //first open the subkey
            Microsoft.Win32.RegistryKey localMachine = Microsoft.Win32.Registry.LocalMachine;

            Microsoft.Win32.RegistryKey sk1;
            try
            {
                sk1 = localMachine.OpenSubKey("Software\\Belmebex", false);
            }
                
            catch
            {
                Console.WriteLine("Unable to open the RUN subkey!");
                localMachine.Close();
                return;
            }

            if (sk1 == null)
            {
                localMachine.Close();
                return;
            }

            //now get the Path value of the subkey
            // If the key exists but has no "Path" value, GetValue returns null and the default stays.
            object o1 = sk1.GetValue("Path");

            if( o1 != null )
            {
                szRoot = o1.ToString();
            }

            sk1.Close();

            localMachine.Close();
        }

        /// <summary>
        /// Caches the first result for this instance, so later calls ignore szRoot. The result
        /// always ends with a backslash.
        /// </summary>
        public string GetDataFolderRoot(string szRoot)
        {
            if( szDataFolder.Length > 0 )
            {
                return szDataFolder + "\\";
            }

            StringBuilder temp = new StringBuilder(2056);

            // A "Data Folder" set in the INI file takes priority over the shell folder lookup.
            GetPrivateProfileString("Parameters", "Data Folder", "", temp, 2056, szRoot + "belmebex\\res\\belmebex.ini");
            szDataFolder = temp.ToString();

            if( szDataFolder.Length == 0 )
            {
                StringBuilder szPath = new StringBuilder(260);

                SHGetFolderPath(IntPtr.Zero, 32803, IntPtr.Zero, 0, szPath);

                szDataFolder = szPath.ToString();
            }

            string szDataFolderLower = szDataFolder.ToLower();

            string szRootLower = szRoot.ToLower();

            // The subfolder is created only when the data folder differs from the root in more
            // than letter case. CreateDirectory does nothing if the folder already exists.
            if( szRootLower != szDataFolderLower )
            {
                //if we don't have write access then make sure we
                //can create the directory
                System.IO.Directory.CreateDirectory(szDataFolder + "\\belmebex");
            }

            return szDataFolder + "\\";
        }

        /// <summary>
        /// Same folder as GetUserModeRoot, with the INI file's relative path added.
        /// </summary>
        public string GetUserModeIniFile()
        {
            string szRoot = "";

            StringBuilder szPath = new StringBuilder(260);

            SHGetFolderPath(IntPtr.Zero, 26, IntPtr.Zero, 0, szPath);

            szRoot = szPath.ToString();

            szRoot += "\\belmebex\\res\\belmebex.ini";

            return szRoot;
        }

        public string GetUserModeRoot()
        {
            string szRoot = "";

            StringBuilder szPath = new StringBuilder(260);

            SHGetFolderPath(IntPtr.Zero, 26, IntPtr.Zero, 0, szPath);

            szRoot = szPath.ToString();

            szRoot += "\\";

            return szRoot;
        }

        public string GetPathToSelf()
        {
            return System.Windows.Forms.Application.ExecutablePath;
        }

        public int getPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            return GetPrivateProfileString(section, key, def, retVal, size, filePath);
        }

        public long writePrivateProfileString(string section, string key, string val, string filePath)
        {
            return WritePrivateProfileString(section, key, val, filePath);
        }
        
    }
}
