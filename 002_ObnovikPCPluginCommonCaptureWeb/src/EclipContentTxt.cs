/*
 * Writes the Text value to a file named content.txt inside a given folder, using the Encoding set
 * through the constructor or the property.
 */
using System.Text;
using System.IO;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
   public class EclipContentTxt
    {
        private const string FILE_NAME = "content.txt";

        private string _Text;
        private Encoding _Encoding;

        public EclipContentTxt()
        {
            
        }

        public EclipContentTxt(string text,Encoding encoding)
        {
            _Text = text;
            _Encoding = encoding;
        }

        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        public Encoding Encoding
        {
            get { return _Encoding; }
            set { _Encoding = value; }
        }

        /// <summary>
        /// Replaces any existing file and adds a line break after the text. A null Encoding makes
        /// the StreamWriter constructor throw, and the folder must already exist.
        /// </summary>
        public void Save(string path)
        {
            string filename = Path.Combine(path, FILE_NAME);
            using (StreamWriter writer = new StreamWriter(filename, false, Encoding))
            {
                writer.WriteLine(Text);
                writer.Close();
            }
        }
    }
}
