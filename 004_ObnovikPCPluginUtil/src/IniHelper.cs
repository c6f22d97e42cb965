/*
 * Reads and writes keys of one INI file through the Win32 private-profile functions. IniFile must
 * be set, through the constructor or the property, before Read or Write is called.
 */
using System.Text;

namespace Obnovik.PCPlugin.Util
{
    public class IniHelper
    {
        private string _IniFile;

        public IniHelper() { }

        public IniHelper(string iniFile)
        {
            this.IniFile = iniFile;
        }

        public string IniFile
        {
            get
            {
                return this._IniFile;
            }
            set
            {
                this._IniFile = value;
            }
        }

        public void Write(string section, string key, string value)
        {
            Win32API.WritePrivateProfileString(section, key, value, this.IniFile);
        }

        public string Read(string section, string key)
        {
            // The API fills at most 500 characters, so longer values are cut short. A missing key
            // reads as the "" default.
            StringBuilder sb = new StringBuilder(500);
            Win32API.GetPrivateProfileString(section, key, "", sb, 500, this.IniFile);
            return sb.ToString();
        }
    }
}
