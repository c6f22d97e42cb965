/*
 * Static helpers for file names, folders, zip archives and bitmaps. The name helpers chain
 * together: GetValidHtmlFileNameFromUrl builds on GetValidFileNameFromUrl, which cleans its result
 * with GetValidFileName. GetValidFileFullName joins a path with CombinePath and keeps renaming
 * through GetNewName until no existing file matches. CompressZip uses GetFileList to gather every
 * file under a folder, then stores the entries with SharpZipLib. UncompressZip writes entries back
 * only under its target folder. The image helpers draw into new Bitmaps through Graphics;
 * MergeImages disposes the images it is given.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.Drawing;
using System.Drawing.Imaging;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// Summary description for FileUtil.
    /// </summary>
    public class FileUtil
    {
        public const string FOLDER_ILLEGAL_CHARS = @"\/:*?""<>|";
        /// <summary>
        /// path分隔符
        /// </summary>
        public const String PATH_SPLIT = "/";

        /// <summary>
        /// path分隔符
        /// </summary>
        public const String PATH_SPLIT2 = @"\";

        /// <summary>
        /// 获取有效的文件名 如果非法会替换为空格
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string GetValidFileName(string filename)
        {
            // Each pass finds one invalid character and replaces every occurrence of it with a
            // space, so the loop ends after at most one pass per distinct bad character. Example:
            // "a:b?c:" becomes "a b c ". A null filename throws.
            char[] chInvalidFileNameChars = Path.GetInvalidFileNameChars();

            int loc = 0;
            string newFilename = filename;
            while ((loc = newFilename.IndexOfAny(chInvalidFileNameChars)) != -1)
            {
                newFilename = newFilename.Replace(newFilename[loc], ' ');
            }
            return newFilename;
        }

        /// <summary>
        /// 从url的path部分截取有效的文件名
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns></returns>
        public static string GetValidFileNameFromUrl(string url)
        {
            int lastIndex = url.LastIndexOf("/");
            int endIndex = url.IndexOf("?");
            string filename;
            if (endIndex >= 0 && endIndex - lastIndex - 1 >= 0)
            {
                filename = url.Substring(lastIndex + 1, endIndex - lastIndex - 1);
            }
            else
            {
                filename = url.Substring(lastIndex + 1);
            }
            if (filename.Length == 0)
            {
                return "temp";
            }
            return GetValidFileName(filename);
        }

        /// <summary>
        /// 从url的path部分截取有效的文件名并强制添加html后缀
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns></returns>
        public static string GetValidHtmlFileNameFromUrl(string url)
        {
            string filename = GetValidFileNameFromUrl(url);
            // The cases: ".htaccess" (dot at 0) becomes "htaccess.html"; "page." becomes
            // "page.html"; "a.php" becomes "a.html"; "readme" (no dot) becomes "readme.html".
            int index = filename.LastIndexOf(".");
            if (index == 0)
            {
                filename = filename.Substring(1) + ".html";
            }
            else if (index == filename.Length - 1)
            {
                filename += "html";
            }
            else if (index > 0)
            {
                filename = filename.Substring(0, index) + ".html";
            }
            else
            {
                filename += ".html";
            }
            return filename;
        }

        /// <summary>
        /// Produces the next name in a numbered series. "file" becomes "file(2)" and "file(2)"
        /// becomes "file(3)". Full-width brackets are read, but the output always uses ASCII
        /// brackets. If the bracketed text is not a number, "(2)" is appended, so "f(a)" becomes
        /// "f(a)(2)". An empty name throws from Substring.
        /// </summary>
        public static string GetNewName(string name)
        {
            string tail = name.Substring(name.Length - 1);
            if (tail != ")" && tail != "）")
            {
                return name + "(2)";
            }

            int pos = name.LastIndexOfAny(new char[2] { '(', '（' });
            if (pos < 0)
            {
                return name + "(2)";
            }

            // Takes the text between the last opening bracket and the closing bracket; for
            // "x(12)", pos is 1 and no is "12".
            string no = name.Substring(pos + 1, name.Length - (pos + 1) - 1);
            int i;
            if (Int32.TryParse(no, out i))
            {
                i++;
                return name.Substring(0, pos) + "(" + i + ")";
            }

            return name + "(2)";
        }

        /// <param name="path">路径 不带最后的反斜杠</param>
        /// <param name="name">文件名</param>
        /// <returns></returns>
        public static string GetValidFileFullName(string path, string name)
        {
            string ext = "";
            // The name is split at its last dot, so "a.b.txt" gives name "a.b" and ext ".txt". A
            // name without a dot gets an empty ext.
            int i = name.LastIndexOf('.');
            if (i > -1)
            {
                ext = name.Substring(i);
                name = name.Substring(0, name.Length - ext.Length);
            }
            return GetValidFileFullName(path, name, ext);
        }

        /// <param name="path">路径 不带最后的反斜杠</param>
        /// <param name="name">文件名 不带扩展名</param>
        /// <param name="ext">扩展名 包括.符号</param>
        /// <returns></returns>
        public static string GetValidFileFullName(string path, string name, string ext)
        {
            string file = FileUtil.CombinePath(path, name) + ext;

            // The method recurses once for each existing candidate: x.txt, x(2).txt, x(3).txt and
            // so on, until a free name is found. It returns that path without creating the file.
            if (File.Exists(file))
            {
                return GetValidFileFullName(path, GetNewName(name), ext);
            }

            return file;
        }
        /// <summary>
        /// 获取有效标题 用于文件命名
        /// </summary>
        /// <param name="title">通常用视频,音频的标题</param>
        /// <returns></returns>
        public static string GetValidTitle(string title)
        {
            title = GetValidFileName(title);
            // The result is trimmed before it is cut to 75 characters, so the cut can leave a
            // trailing space.
            title = Regex.Replace(title, "[^[^\\x00-\\xff][a-zA-Z0-9-+_ ]]", " ", RegexOptions.IgnoreCase).Trim();
            if (title.Length > 75)
            {
                title = title.Substring(0, 75);
            }
            return title;
        }

        /// <summary>
        /// 验证用户输入是否有效,一个用户见输入检验
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsValidTitleInput(char key)
        {
            // Single-key form for checking typed characters one at a time.
            return IsValidTitleInput(key.ToString());
        }

        public static bool IsValidTitleInput(string input)
        {
            // The same two tests that GetValidTitle uses to clean titles. Input passes only if it
            // has no invalid file name character and no match for the pattern.
            if (input.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            if (Regex.IsMatch(input, "[^[^\\x00-\\xff][a-zA-Z0-9-+_ ]]"))
            {
                return false;
            }
            return true;
        }

        //================================================
        //返回文件夹中的所有子文件夹
        //两类特殊文件夹，1）剪贴图 剪贴类 2）UID＿;；目录不会返回
        //================================================
        public static List<string> GetDirectory(string folderFullName)
        {
            // A missing folder gives null, but an existing folder with no subfolders gives an
            // empty list. Only names are returned, not full paths.
            if (!Directory.Exists(folderFullName))
            {
                return null;
            }
            DirectoryInfo folders = new DirectoryInfo(folderFullName);
            List<string> dirList = new List<string>();
            foreach (DirectoryInfo dir in folders.GetDirectories())
            {
                //过滤掉临时文件夹
                if (dir.Name.IndexOf(';') < 0 && dir.Name.IndexOf(".clip")== -1)
                {
                    dirList.Add(dir.Name);
                }
            }
            return dirList;
        }

        /// <summary>
        /// 返回文件夹中的所有文件
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static List<string> GetFileList(string directory)
        {
            List<string> allFiles = new List<string>();
            // Full paths are collected depth-first: the files of a folder come before the contents
            // of its subfolders.
            string[] files = Directory.GetFiles(directory);
            foreach (string file in files)
            {
                allFiles.Add(file);
            }
            string[] directorys = Directory.GetDirectories(directory);
            foreach (string folder in directorys)
            {
                List<string> fileList = GetFileList(folder);
                foreach (string file in fileList)
                {
                    allFiles.Add(file);
                }
            }
            // A folder with no files anywhere below it is reported as the single entry directory +
            // "/". CompressZip turns that entry into a directory entry, so empty folders survive
            // zipping.
            if (allFiles.Count == 0)
            {
                allFiles.Add(directory + "/");
            }
            return allFiles;
        }

        #region 复制目录

        /// <summary>
        /// 复制目录
        /// </summary>
        /// <param name="srcDir">源目录名</param>
        /// <param name="tgtDir">目的目录名</param>
        public static void CopyDirectory(string srcDir, string tgtDir)
        {
            DirectoryInfo source = new DirectoryInfo(srcDir);
            DirectoryInfo target = new DirectoryInfo(tgtDir);

            // Both paths end in a separator for the prefix test, so a sibling such as "C:\ab" may take a
            // copy of "C:\a". Copying into itself would otherwise recurse without end.
            if ((target.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).StartsWith(source.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.CurrentCultureIgnoreCase))
            {
                throw new Exception("父目录不能拷贝到子目录！");
            }

            // Files in the target folder with the same name are overwritten, because File.Copy is
            // called with overwrite true.
            if (!target.Exists)
            {
                target.Create();
            }

            FileInfo[] files = source.GetFiles();

            for (int i = 0; i < files.Length; i++)
            {
                File.Copy(files[i].FullName, target.FullName + @"\" + files[i].Name, true);
            }

            DirectoryInfo[] dirs = source.GetDirectories();

            for (int j = 0; j < dirs.Length; j++)
            {
                // Recurses into each subfolder with the same guard, creating the matching target
                // subfolder first.
                CopyDirectory(dirs[j].FullName, target.FullName + @"\" + dirs[j].Name);
            }
        }

        #endregion

        #region 创建子目录

        public static void CreateSubDirectory(string parentPath, string[] subFolders)
        {
            Logger.GetRoot().Info("在目录[" + parentPath + "]中创建分类文件夹.如果已经存在则不再创建.");

            DirectoryInfo folders = new DirectoryInfo(parentPath);

            // The existing subfolders are listed again for each requested name, so a folder
            // created earlier in the loop is found when the same name appears again later.
            for (int i = 0; i < subFolders.Length; i++)
            {
                bool exist = false;

                foreach (DirectoryInfo dir in folders.GetDirectories())
                {
                    // The name comparison is an exact, case-sensitive string match.
                    if (subFolders[i] == dir.Name)
                    {
                        exist = true;
                        Logger.GetRoot().Info(subFolders[i] + "已经存在,不再创建.");
                        break;
                    }
                }

                if (!exist)
                {
                    Logger.GetRoot().Info(subFolders[i] + "不存在,准备创建.");
                    string directory = parentPath + @"\" + subFolders[i];
                    Directory.CreateDirectory(directory);
                    Logger.GetRoot().Info(subFolders[i] + "创建成功.");
                }
            }
        }

        #endregion

        #region 压缩文件
        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="sourceFileOrDir">源文件或者目录</param>
        /// <param name="destFileName">目的压缩文件名</param>
        public static void CompressZip(string sourceFileOrDir, string destFileName)
        {
            CompressZip(sourceFileOrDir, destFileName, false);
        }

        public static void CompressZip(string sourceFileOrDir, string destFileName, bool includeDir)
        {
            // FileInfo is used even for a folder path; DirectoryName is then the folder's parent.
            FileInfo file = new FileInfo(sourceFileOrDir);
            string directory = file.DirectoryName;
            if (File.Exists(sourceFileOrDir))
            {
                CompressZip(new string[] { file.FullName }, destFileName, directory);
            }
            else if (Directory.Exists(sourceFileOrDir))
            {
                // The entry root depends on includeDir. For "C:\data\logs" and the file
                // "C:\data\logs\a.txt", includeDir false gives the entry "\a.txt". includeDir true
                // keeps the folder name, giving "\logs\a.txt".
                CompressZip(GetFileList(file.FullName).ToArray(), destFileName, includeDir ? file.DirectoryName : file.FullName);
            }
            else
            {
                throw new Exception("Can not find the directory or file: " + sourceFileOrDir + ".");
            }
        }

        public static void CompressZip(string[] sourceFileOrDirs, string destFileName, string rootDir)
        {
            ZipFile zipFile = null;
            try
            {
                // Create starts a new archive at destFileName. The entries are added inside one
                // BeginUpdate/CommitUpdate batch.
                zipFile = ZipFile.Create(destFileName);
                zipFile.BeginUpdate();
                foreach (string item in sourceFileOrDirs)
                {
                    string entryName = null;
                    if (rootDir == null || rootDir == "")
                    {
                        entryName = item;
                    }
                    else
                    {
                        // rootDir.Length characters are cut from the front of each item without
                        // checking that item starts with rootDir. An empty folder's marker
                        // "C:\data\logs/" under root "C:\data\logs" leaves "/", which is skipped.
                        entryName = item.Remove(0, rootDir.Length);
                        if (entryName == "" || entryName == @"\" || entryName == PATH_SPLIT)
                        {
                            continue;
                        }
                    }
                    // Items that are not existing files are taken to be folders; this includes the
                    // directory + "/" markers from GetFileList.
                    if (File.Exists(item))
                    {
                        zipFile.Add(item, entryName);
                    }
                    else
                    {
                        zipFile.AddDirectory(entryName);
                    }
                }
                zipFile.CommitUpdate();
            }
            catch (Exception ex)
            {
                if (zipFile != null)
                {
                    // The pending update is abandoned and the exception is thrown again; the
                    // finally block still closes the archive.
                    zipFile.AbortUpdate();
                }
                throw ex;
            }
            finally
            {
                if (zipFile != null)
                {
                    zipFile.Close();
                }
            }
        }

        #endregion 压缩文件

        #region 解压文件
        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="zipFile">压缩文件名</param>
        /// <param name="destPath">目的目录</param>
        public static void UncompressZip(string zipFile, string destPath)
        {
            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);
            }
            // A trailing separator is added so the prefix test below cannot match a sibling
            // folder: with "C:\out\" as the prefix, a path like "C:\out2\x" is rejected.
            string destFullPath = Path.GetFullPath(destPath);
            if (!destFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                destFullPath += Path.DirectorySeparatorChar;
            }
            using (ZipFile zip = new ZipFile(zipFile))
            {
                foreach (ZipEntry ze in zip)
                {
                    string entryFile = destPath + @"\" + ze.Name;
                    string entryFullPath = Path.GetFullPath(entryFile);
                    // Each entry's resolved path must lie under the target folder, otherwise
                    // extraction stops with an exception. Entries handled before that point stay
                    // on disk.
                    if (!entryFullPath.StartsWith(destFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("Zip entry is outside of the target directory: " + ze.Name + ".");
                    }

                    if (ze.IsFile)
                    {
                        // File.Create needs the parent folder to exist, and an archive need not list
                        // directory entries before their files, so the folder is created here.
                        Directory.CreateDirectory(Path.GetDirectoryName(entryFullPath));
                        using (FileStream output = File.Create(entryFile))
                        {
                            int size = 2048;
                            byte[] data = new byte[2048];

                            Stream input = zip.GetInputStream(ze);
                            // Copies in 2048-byte chunks until Read returns 0. File.Create
                            // overwrites any existing file of the same name.
                            while (true)
                            {
                                size = input.Read(data, 0, data.Length);
                                if (size > 0)
                                {
                                    output.Write(data, 0, size);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            input.Close();
                            output.Close();
                        }
                    }
                    else if (!Directory.Exists(entryFile))
                    {
                        Directory.CreateDirectory(entryFile);
                    }
                }
                zip.Close();
            }
        }
        #endregion 解压文件

        #region 图像处理

        /// <summary>
        /// 合并图像,垂直合并，宽度支持不同高度支持合并
        /// </summary>
        /// <param name="imageList">合并图像列表</param>
        /// <returns></returns>
        public static Image MergeImages(List<Image> imageList)
        {
            if (imageList == null || imageList.Count == 0)
            {
                return null;
            }
            // A single image is returned as the same instance, not copied and not disposed.
            if (imageList.Count == 1)
            {
                return imageList[0];
            }

            //计算总尺寸
            int totalWidth = imageList[0].Width;
            int totalHeight = 0;
            foreach (var image in imageList)
            {
                // The canvas is as wide as the widest image and as tall as all images together.
                // Images of 100x50 and 80x30 give 100x80, with the second image drawn at y = 50.
                totalWidth = Math.Max(totalWidth, image.Width);
                totalHeight += image.Height;
            }

            //创建合并图
            Bitmap tempBitmap = new Bitmap(totalWidth, totalHeight);
            using (Graphics g = Graphics.FromImage(tempBitmap))
            {
                int y = 0;
                for (int i = 0; i < imageList.Count; i++)
                {
                    g.DrawImageUnscaled(imageList[i], 0, y, imageList[i].Width, imageList[i].Height);
                    y += imageList[i].Height;
                    // Each input image is disposed once drawn, so callers must not use the list's
                    // images afterwards.
                    imageList[i].Dispose();
                }
            }

            return tempBitmap;
        }

        /// <summary>
        /// 根据矩形来截取图像
        /// </summary>
        /// <param name="image">图片流</param>
        /// <param name="rect">矩形对象</param>
        /// <returns></returns>
        public static Image GetImageByRect(Image image, Rectangle rect)
        {
            // A null image or an empty rectangle returns the input unchanged.
            if (image == null || rect.IsEmpty)
            {
                return image;
            }

            Bitmap tempImage = new Bitmap(rect.Width, rect.Height);
            using (Graphics tempGraphics = Graphics.FromImage(tempImage))
            {
                // The rect region of the source is copied, pixel for pixel, to the top-left corner
                // of a bitmap of rect's size.
                tempGraphics.DrawImage(image, 0, 0, rect, GraphicsUnit.Pixel);
            }

            return tempImage;
        }

        /// <summary>
        /// 缩略图生成 并保存到指定文件 jpg格式
        /// 由于ps本身信息丢失 jpg格式会出现偏色现象
        /// png 格式存在 无法还原为jpg的问题
        /// 如果qt支持某种有损压缩格式较好
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        /// <param name="destSize"></param>
        public static void SaveThumbnailImage(string sourceFile, string destFile, Size destSize)
        {
            Rectangle tempRect = new Rectangle(0, 0, destSize.Width, destSize.Height);
            // This bitmap is disposed before the result below replaces it.
            Image tempImage = new Bitmap(tempRect.Width, tempRect.Height);
            // The source file is opened only for the time it takes to draw the thumbnail.
            using (Bitmap sourceImage = new Bitmap(sourceFile))
            {
                tempImage.Dispose();
                tempImage = GetThumbnailImage(sourceImage, destSize);
            }
            // Always written as JPEG, whatever the extension of destFile. The thumbnail is disposed
            // after saving.
            tempImage.Save(destFile, ImageFormat.Jpeg);
            tempImage.Dispose();
        }

        /// <summary>
        /// 获取缩略图,支持jpg bmp 传过来的图像不允许是缩略图
        /// </summary>
        /// <param name="sourceImage">大图</param>
        /// <param name="destSize">宽高</param>
        /// <returns></returns>
        public static Image GetThumbnailImage(Image sourceImage, Size destSize)
        {
            // A null image or an empty size returns the source unchanged.
            if (sourceImage == null || destSize.IsEmpty)
            {
                return sourceImage;
            }

            Bitmap tempImage = new Bitmap(destSize.Width, destSize.Height);

            using (Graphics tempGraphics = Graphics.FromImage(tempImage))
            {
                // The whole source is stretched into destSize without keeping its aspect ratio; a
                // 400x300 source drawn at 100x100 is squeezed horizontally.
                tempGraphics.DrawImage(sourceImage, new Rectangle(0, 0, destSize.Width, destSize.Height),
                    0, 0, sourceImage.Width, sourceImage.Height, GraphicsUnit.Pixel);
            }

            return tempImage;
        }

        public static void SaveAsImage(string sourceFile, string destFile)
        {
            // Image.FromFile keeps the source file open until the using block disposes the image.
            using (Image sourceImage = Image.FromFile(sourceFile))
            {
                sourceImage.Save(destFile);
            }
        }
        #endregion 图像处理

        /// <summary>
        /// 拼合路径
        /// </summary>
        /// <param name="path1"></param>
        /// <param name="path2"></param>
        /// <returns></returns>
        public static string CombinePath(string path1, string path2)
        {
            // If one side is null or empty, the other is returned as it is.
            if (path1 == null || path1 == "")
            {
                return path2;
            }
            if (path2 == null || path2 == "")
            {
                return path1;
            }

            string tail = path1.Substring(path1.Length - 1);
            string head = path2.Substring(0, 1);
            // A separator is added only when neither side has one at the join. "C:\d" + "x" gives
            // "C:\d/x". "a/" + "/b" keeps both separators, giving "a//b".
            if (tail == @"\" || tail == "/" || head == @"\" || head == "/")
            {
                return path1 + path2;
            }
            return path1 + "/" + path2;
        }

        public static string RemoveFileExt(string filename)
        {
            int pos = filename.LastIndexOf('.');
            // pos > 0 leaves names that only start with a dot unchanged, so ".bashrc" stays as it
            // is. "a.tar.gz" becomes "a.tar".
            if (pos > 0)
            {
                return filename.Substring(0, pos);
            }
            return filename;
        }
    }
}
