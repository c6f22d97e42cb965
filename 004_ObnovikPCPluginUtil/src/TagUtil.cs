/*
 * Keeps the tag list as the folders under the data path, loaded into a TagNode tree. It also
 * offers helpers for tag input: an illegal-character check, splitting of ';'-separated names,
 * detection of empty tags and lookup of a child by name. The list is shared static state that each
 * ReadTagList call replaces. GetTagList returns an empty list until ReadTagList has run.
 */
using System;
using System.Collections.Generic;

namespace Obnovik.PCPlugin.Util
{
    public class TagUtil
    {
        private static NodeList _TagList = new NodeList();

        private static List<String> _ValidTagList = new List<string>();
        private static List<String> _UsingTagList = new List<string>();

        public const int DEFAULT_TAG_WIDTH = 90;

        public const int DEFAULT_MAX_TAG_COUNT = 5;

        public const int TAG_HEIGHT = 23;

        public const int TAG_HORIZONTAL_WIDTH = 10;

        public const int MAX_TAG_LENGTH = 20;

        /// <summary>
        /// Placeholder texts that IsEmptyTag treats the same as an empty tag.
        /// </summary>
        public const String NO_TAG = "无分类";
        public const String NO_TAG2 = "请输入分类名";

        public static String IllegalChars = "\\/:*?\"<>|,.?':@;!`()&~#|[]{}^$=%";

        /// <summary>
        /// 读取分类列表
        /// </summary>
        public static void ReadTagList()
        {
            InitTagList();
        }

        private static void InitTagList()
        {
            TagNode tagRoot = new TagNode();
            tagRoot.GetChildrenFromDir(CommonDefine.GetDataPath());

            // 清空根目录的名字和分类列表返回
            tagRoot.Name = null;
            // The returned nodes still point to the discarded tagRoot as their parent, so their
            // Path starts at "/".
            _TagList = tagRoot.Children;
        }

        public static NodeList GetTagList()
        {
            return _TagList;
        }

        /// <summary>
        /// Rejects any character in IllegalChars. This includes ';', so a typed name cannot contain
        /// the separator that GetTagNames splits on.
        /// </summary>
        public static bool IsValidInput(char key)
        {
            if (IllegalChars.IndexOf(key) >= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// "a;b" gives ["a", "b", "a;b"], with the full input appended as the last element. A
        /// single name "a" gives ["a"], because the last slot is then the only slot and is
        /// overwritten with the same text.
        /// </summary>
        public static String[] GetTagNames(String tagNames)
        {

            string[] tagFiles = tagNames.Split(';');

            string[] returnTags = null;

            if (tagFiles.Length > 1)
            {

                returnTags = new string[tagNames.Split(';').Length + 1];
            }
            else
            {

                returnTags = new string[tagNames.Split(';').Length];

            }

            for (int i = 0; i < tagFiles.Length; i++)
            {
                returnTags[i] = tagFiles[i];
            }
            returnTags[returnTags.Length - 1] = tagNames;
            return returnTags;
        }

        public static bool IsEmptyTag(String tag)
        {
            return String.IsNullOrEmpty(tag) || tag == NO_TAG || tag == NO_TAG2;
        }

        public static TagNode GetChild(TagNode parent, String tag)
        {
            if (parent == null || parent.Children == null || parent.Children.Count == 0)
            {
                return null;
            }
            return GetChild(parent.Children, tag);
        }

        /// <summary>
        /// Returns the first node whose Name matches exactly, or null. The foreach casts each
        /// element to TagNode.
        /// </summary>
        public static TagNode GetChild(NodeList tagNodes, String tag)
        {
            if (tagNodes != null)
            {
                foreach (TagNode tagNode in tagNodes)
                {
                    if (tagNode.Name == tag)
                    {
                        return tagNode;
                    }
                }
            }
            return null;
        }
    }
}
