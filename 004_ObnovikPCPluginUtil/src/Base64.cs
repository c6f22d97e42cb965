/*
 * Converts text, image files and text files to and from Base64 strings. Text passes through a
 * named or given Encoding in both directions. Image data is re-encoded as JPEG before it is
 * encoded, and decoded image data is written back out through System.Drawing. The text methods
 * return their input unchanged when encoding or decoding fails, while ConvertToImage lets a bad
 * Base64 string throw. FileToBase64String reads a whole file and passes its text to EncodeBase64.
 */
using System;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 内容编码类
    /// </summary>
    public class Base64
    {
        /// <summary>
        /// Nothing in this class assigns this flag, so EncodeBase64 always takes its encoding
        /// branch.
        /// </summary>
        private static bool is_base64 = true;

        //=================================================================
        // 加 密 编 码
        // 默认情况下对文本进行base64编码
        //=================================================================
        public static string EncodeBase64(string code_type, string data)
        {
            string encode = "";
            // Null input gives an empty string instead of an exception.
            if (data == null)
            {
                return encode;
            }

            if (is_base64)
            {
                try
                {
                    // An unknown code_type name, or any other failure here, sends control to the
                    // catch, which returns data unchanged. Callers therefore cannot tell from the
                    // result alone whether the text was encoded.
                    byte[] bytes = Encoding.GetEncoding(code_type).GetBytes(data);
                    encode = Convert.ToBase64String(bytes);
                }
                catch
                {
                    encode = data;
                }
            }
            else
            {
                encode = data;
            }
            return encode;
        }
        //=================================================================
        // 解 密 编 码
        // 在decode字符时，如果 data 不是正确的base64编码，则原样输出
        //=================================================================
        public static string DecodeBase64(string data, string codeType)
        {
            // The encoding is looked up here, outside the try of the other overload, so an unknown
            // codeType name throws instead of falling back to the input.
            return DecodeBase64(data, Encoding.GetEncoding(codeType));
        }
        public static string DecodeBase64(string data, Encoding encoding)
        {
            string decode = "";
            if (data == null)
            {
                return decode;
            }
            try
            {
                // Text that is not valid Base64, such as "abc" (its length is not a multiple of
                // four), lands in the catch and is returned as it came in.
                byte[] bytes = Convert.FromBase64String(data);
                decode = encoding.GetString(bytes);
            }
            catch
            {
                decode = data;
            }

            return decode;
        }

        //=================================================================
        // 读取图片文件并将其转换为Base64编码
        //=================================================================

        public static string ImgToBase64String(string Imagefilename)
        {
            Bitmap bmp = null;
            MemoryStream ms = null;
            string strbase64 = "";
            try
            {
                // 通过文件流读取：Mono的Bitmap直接打开路径，不认反斜杠
                bmp = new Bitmap(new MemoryStream(File.ReadAllBytes(Imagefilename)));
                ms = new MemoryStream();
                // Whatever the source file's format, the bytes produced are JPEG.
                bmp.Save(ms, ImageFormat.Jpeg);
                byte[] arr = new byte[ms.Length];
                // Save leaves the position at the end of the stream, so it is reset to 0 before
                // the whole stream is read into arr.
                ms.Position = 0;
                ms.Read(arr, 0, (int)ms.Length);
                strbase64 = Convert.ToBase64String(arr);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the method returns the empty string it
                // started with.
                Logger.GetRoot().Error("图片编码转换失败", ex);
            }
            finally
            {
                if (bmp != null) bmp.Dispose();
                if (ms != null) ms.Close();
            }
            return strbase64;
        }

        //========================================
        //读取指定文件中的文本内容
        //========================================
        public static string FileToBase64String(string filename, Encoding code_type)
        {
            // The file is decoded with code_type. EncodeBase64 then turns the text back into bytes
            // before the Base64 step.
            using (StreamReader sr = new StreamReader(filename, code_type))
            {
                String content = sr.ReadToEnd();
                // WebName is passed back into GetEncoding, so the text is re-encoded with the
                // same encoding it was read with (BodyName may name another one).
                return EncodeBase64(code_type.WebName, content);
            }
        }
        //====================================
        //把Base64String转换为图片
        //====================================
        public static void ConvertToImage(string data, String filename)
        {
            // Null data writes nothing. Invalid Base64 throws FormatException from
            // FromBase64String, unlike DecodeBase64, which falls back to its input.
            if (data == null)
                return;
            //将Base64编码转换为图片
            byte[] bt = Convert.FromBase64String(data);  //将要转换的字符串转换为Byte[]
            MemoryStream mStream = new MemoryStream(bt);  //将Byte[]放入内存流中
            using (Image img = System.Drawing.Image.FromStream(mStream))
            {
                img.Save(filename);   //保存图片 
            }
        }
    }
}
