/*
 * Turns text files holding a data URI of the form "header,payload" into real files.
 * SaveMHtmlFromBinary decodes the base64 payload as UTF-8 text and writes it as the output file.
 * SaveImageFromBinary first checks that the header reads "data:image/...;base64" and then hands
 * the payload to Base64.ConvertToImage. Both read the whole source file and throw on any format
 * mismatch.
 */
using System;
using System.IO;
using System.Text;

using log4net;

namespace Obnovik.PCPlugin.Util
{
    public class MHtmlUtil
    {
        public static void SaveMHtmlFromBinary(string sourcePath, string destPath)
        {
            string data = File.ReadAllText(sourcePath);
            string[] content = data.Split(',');

            if (content == null)
            {
                throw new Exception("No data in file.");
            }

            // The text must contain exactly one comma. An empty file gives a single element and
            // fails here.
            if (content.Length != 2)
            {
                throw new Exception("Data format is invalid.");
            }

            string contentString = Base64.DecodeBase64(content[1], "utf-8");
            File.WriteAllText(destPath, contentString, Encoding.GetEncoding("utf-8"));
        }

        public static void SaveImageFromBinary(string sourcePath, string destPath)
        {
            string data = File.ReadAllText(sourcePath);
            string[] content = data.Split(',');
            if (content == null)
            {
                throw new Exception("No data in file.");
            }
            if (content.Length != 2)
            {
                throw new Exception("Data format is invalid.");
            }

            // Tracing "data:image/png;base64": ':' gives "data" and "image/png;base64", and the
            // first part is not checked. Then ';' gives "image/png" and "base64", and '/' gives
            // "image" and "png".
            string[] type = content[0].Split(':');
            if (type.Length != 2)
            {
                throw new Exception("Data information format is invalid: " + content[0]);
            }

            type = type[1].Split(';');
            if (type.Length != 2)
            {
                throw new Exception("Data information format is invalid: " + content[0]);
            }

            // The encoding name is compared case-insensitively, so "BASE64" also passes.
            if (!"base64".Equals(type[1], StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Data decode must be base64: " + type[1]);
            }

            string[] mediaType = type[0].Split('/');
            // Only the main type is checked, so any subtype such as "png" or "jpeg" is accepted.
            if (mediaType.Length != 2 || !"image".Equals(mediaType[0], StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Data type is invalid: " + type[0]);
            }

            Base64.ConvertToImage(content[1], destPath);
        }

    }
}
