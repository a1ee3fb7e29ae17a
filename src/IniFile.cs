/*
 * Reads and writes keys in an INI-style file through the Win32 profile-string functions, using the
 * file path passed to the constructor.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace VelvoVo
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /**
         * INIPATH : SharedFolder\xxx.cfg
         */
        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /**
         * Write KEY Value
         */
        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /**
         * Read KEY Value
         */
        public string IniReadValue(string Section, string Key)
        {
            // The buffer holds 255 characters including the terminator, so longer values come back
            // cut to 254. A missing key or file yields the empty default.
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }
    }
}
