/*
 * Static wrappers over XmlDocument that each load a file, find one node by XPath with
 * SelectSingleNode, and read or change it. The writing methods save the whole document back to the
 * same path. An empty attribute name switches a method from attribute handling to the element's
 * inner text, or to the element itself. Every call reloads the file, so no state is kept between
 * calls. GetChildXmlNode differs: it works on a node that is already loaded and filters its direct
 * children by element name and attribute value.
 */
using System;
using System.Xml;

using Newtonsoft.Json;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 功能：操作格式化XML文档，传入XML文档地址
    /// 适用范围：操作格式化XML文件，访问级别为读/写、删除元素节点，添加子元素节点，增加元素属性，修改元素属性等等
    /// </summary>
    public class XmlHelper
    {
        public XmlHelper()
        {
        }

        /// <summary>
        /// 读取XML数据
        /// </summary>
        /// <param name="path">xml文件路径</param>
        /// <param name="node">要读取的节点</param>
        /// <param name="attribute"></param>
        /// <returns>返回读取的值</returns>
        public static string Read(string path, string node, string attribute)
        {
            string value = "";
            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver keeps the loader from fetching external DTDs or entities that the
            // file refers to.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            XmlNode xmlNode = xmlDoc.SelectSingleNode(node);
            // The node, and the attribute when one is named, must exist. Otherwise this line
            // throws instead of returning "".
            value = attribute.Equals("") ? xmlNode.InnerText : xmlNode.Attributes[attribute].Value;
            return value;
        }

        /// <summary>
        /// 插入XML
        /// </summary>
        /// <param name="path">xml文件路径</param>
        /// <param name="node">父节点</param>
        /// <param name="element">需要插入的子节点</param>
        /// <param name="attribute">属性</param>
        /// <param name="value">属性值</param>
        public static void Insert(string path, string node, string element, string attribute, string value)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            XmlNode xn = xmlDoc.SelectSingleNode(node);
            if (xn != null)
            {
                // With no element name, this only sets an attribute on the found node. If both
                // element and attribute are empty, nothing changes, but the file is still saved.
                if (element.Equals(""))
                {
                    if (!attribute.Equals(""))
                    {
                        XmlElement xe = (XmlElement)xn;
                        xe.SetAttribute(attribute, value);
                    }
                }
                else
                {
                    // The new child gets either text or one attribute, never both, and is added
                    // after the existing children.
                    XmlElement xeNew = xmlDoc.CreateElement(element);
                    if (attribute.Equals(""))
                    {
                        xeNew.InnerText = value;
                    }
                    else
                    {
                        xeNew.SetAttribute(attribute, value);
                    }
                    xn.AppendChild(xeNew);
                }
            }
            // Saves even when the XPath matched nothing.
            xmlDoc.Save(path);
        }

        /// <summary>
        /// 更新XML
        /// </summary>
        /// <param name="path">xml文件路径</param>
        /// <param name="node">要更新的节点</param>
        /// <param name="attribute">属性</param>
        /// <param name="value">属性值</param>
        public static void Update(string path, string node, string attribute, string value)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            XmlNode xn = xmlDoc.SelectSingleNode(node);
            if (xn != null)
            {
                // The match must be an element; an XPath that selects an attribute or a text node
                // throws InvalidCastException here.
                XmlElement xe = (XmlElement)xn;
                if (attribute.Equals(""))
                {
                    xe.InnerText = value;
                }
                else
                {
                    xe.SetAttribute(attribute, value);
                }
            }
            xmlDoc.Save(path);
        }

        /// <summary>
        /// 删除XML
        /// </summary>
        /// <param name="path">xml文件路径</param>
        /// <param name="node">要修改的节点</param>
        /// <param name="attribute">属性</param>
        public static void Delete(string path, string node, string attribute)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            XmlNode xn = xmlDoc.SelectSingleNode(node);
            XmlElement xe = (XmlElement)xn;
            // A path that finds no node changes nothing.
            if (xn == null)
            {
                return;
            }
            if (attribute.Equals(""))
            {
                // Removes the element together with its whole subtree.
                xn.ParentNode.RemoveChild(xn);
            }
            else
            {
                xe.RemoveAttribute(attribute);
            }
            // Saves only when a node was found, unlike Insert and Update.
            xmlDoc.Save(path);
        }

        /// <summary>
        /// 获取某节点
        /// </summary>
        /// <param name="path">xml文件路径</param>
        /// <param name="node">父节点</param>
        public static XmlNode GetXmlNode(string path, string node)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(path);
            // Returns null when nothing matches. The node stays attached to its loaded document,
            // so edits to it are not written back to the file.
            return xmlDoc.SelectSingleNode(node);
        }

        /// <summary>
        /// 获取某节点
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <param name="childNode">子节点</param>
        /// <param name="attribute">需要过滤的属性名称</param>
        /// <param name="attributeValue">需要过滤的属性值</param>
        /// <returns></returns>
        public static XmlNode GetChildXmlNode(XmlNode parent, string childNode, string attribute, string attributeValue)
        {
            // Searches only direct children and returns the first match. Name and value
            // comparisons are ordinal and case-sensitive.
            foreach (XmlNode xl in parent.ChildNodes)
            {
                if (xl.NodeType == XmlNodeType.Element && xl.Name == childNode)
                {
                    // A matching element without the filter attribute is skipped.
                    if (xl.Attributes != null && xl.Attributes[attribute] != null && xl.Attributes[attribute].Value == attributeValue)
                    {
                        return xl;
                    }
                }

            }
            return null;
        }

    }
}
