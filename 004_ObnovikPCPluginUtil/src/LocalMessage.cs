/*
 * Loads a JSON file whose top-level properties each hold an object with a "message" value, then
 * substitutes those messages into text or looks one up by name. With {"hi":{"message":"Hello"}},
 * Update turns "__MSG_hi__!" into "Hello!", Get("hi") returns "Hello", and an unknown name gives
 * null.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 本语言存储对象。用来处理 __MSG_messageName__ 类型数据
    /// </summary>
    public class LocalMessage
    {
        const string KEY_FORMAT = "__MSG_{0}__";
        const string PROPERTY_MESSAGE = "message";
        const string PROPERTY_DESCRIPTION = "description";
        JObject _Manifest;

        public LocalMessage(string filename)
        {
            string json = File.ReadAllText(filename);
            // A top-level JSON value other than an object fails this cast; a literal null leaves
            // _Manifest null, so Update returns its input unchanged and Get returns null.
            _Manifest = (JObject)JsonConvert.DeserializeObject(json);
        }

        public string Update(string sourceMessage)
        {
            if (_Manifest != null && _Manifest.HasValues)
            {
                string key;
                foreach (JProperty jp in _Manifest.Properties())
                {
                    key = string.Format(KEY_FORMAT, jp.Name);
                    sourceMessage = sourceMessage.Replace(key, jp.Value[PROPERTY_MESSAGE].ToString());
                }
            }
            return sourceMessage;
        }

        public string Get(string keyName)
        {
            if (_Manifest != null && _Manifest.HasValues)
            {
                JToken token = _Manifest[keyName];
                if (token != null)
                {
                    return token[PROPERTY_MESSAGE].ToString();
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
    }
}
