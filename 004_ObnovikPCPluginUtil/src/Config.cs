/*
 * Reads application settings through ConfigurationManager. Get looks up an appSettings value and
 * can fill its placeholders with string.Format. GetList copies every value of a named section into
 * an array.
 */
using System.Configuration;

namespace Obnovik.PCPlugin.Util
{
    public class Config
    {

        /// <summary>
        /// 根据KEY取VALUE
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        static public string Get(string key)
        {
            return Get(key, null);
        }

        /// <summary>
        /// Returns the raw value when the key is missing or no argument array is passed (Get(key)
        /// passes null). Otherwise "Hello {0}" with "x" gives "Hello x".
        /// </summary>
        static public string Get(string key, params object[] parameters)
        {
            string v = ConfigurationManager.AppSettings[key];
            if (v == null || parameters == null)
            {
                return v;
            }

            return string.Format(v, parameters);
        }

        static public string[] GetList(string tag)
        {
            string[] list = null;

            object script = System.Configuration.ConfigurationManager.GetSection(tag);
            if (script is System.Collections.Specialized.NameValueCollection)
            {
                System.Collections.Specialized.NameValueCollection nameValue = (System.Collections.Specialized.NameValueCollection)script;
                // A section that is empty, missing or not a NameValueCollection returns null, not
                // an empty array.
                if (nameValue.Count > 0)
                {
                    list = new string[nameValue.Count];
                    nameValue.CopyTo(list, 0);
                }
            }

            return list;
        }

    }
}
