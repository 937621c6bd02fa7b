/*
 * Writes object property values into an XmlDocument and reads them back. Writing starts with
 * CreateNewDoc, which makes an Object root. The AppendValue overloads read properties by
 * reflection and append elements under RootNode, the current insertion point, and the overloads
 * taking an object open a new Object element under the root whenever the object changes.
 * ChildValue_Begin moves RootNode into a new child and ChildValue_End moves it back to the parent,
 * so calls must be paired. SaveDoc writes the document and then clears all document state. Reading
 * loads a document with the stream or file CreateNewDoc overloads, then either looks up an object
 * element by its Name attribute or walks elements with Next and Read, which keep their cursors in
 * nodeIndex and subIndex.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Layer
{
    /// <summary>
    /// As a Component it can sit in a designer container. The container disposes it through the
    /// base Dispose path, not through the new Dispose below.
    /// </summary>
    public class XMLDefine : System.ComponentModel.Component
    {
        /// <summary>
        /// 定义结构树或属性树
        /// </summary>
        private System.Xml.XmlDocument xmlDoc;
        /// <summary>
        /// 结构树节点
        /// </summary>
        private System.Xml.XmlElement xmlE;
        /// <summary>
        /// 当前所处理的对象
        /// </summary>
        private object xmlObj;
        /// <summary>
        /// 根节点
        /// </summary>
        private System.Xml.XmlNode RootNode;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// 节点内部偏移量
        /// </summary>
        private int nodeIndex = -1;
        /// <summary>
        /// 子节点偏移量
        /// </summary>
        private int subIndex = -1;

        public XMLDefine()
        {
            InitializeComponent();
        }

        public XMLDefine(System.ComponentModel.IContainer container)
        {
            // Registering with the container lets the container dispose this component along with
            // the others it holds.
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// 创建一个新的Xml文档
        /// </summary>
        public void CreateNewDoc()
        {
            // Replaces any previous document. RootNode starts at the root element, so AppendValue
            // calls made before any object is given write directly under it.
            xmlDoc = new System.Xml.XmlDocument();
            xmlE = xmlDoc.CreateElement("Object");
            RootNode = xmlDoc.AppendChild(xmlE);
        }
        /// <summary>
        /// 附加一个属性(结构树)
        /// </summary>
        /// <param name="propertyName">属性的Name</param>
        public void AppendValue(string propertyName)
        {
            // Reads the property from xmlObj, so an object-taking overload must have set it first.
            // A missing property or a null value throws NullReferenceException, and no Type
            // attribute is written.
            System.Xml.XmlNode Child = xmlDoc.CreateNode("element", propertyName, "");
            System.Reflection.PropertyInfo Info = xmlObj.GetType().GetProperty(propertyName);
            Child.InnerText = Info.GetValue(xmlObj, null).ToString();
            RootNode.AppendChild(Child);
        }

        public void AppendValue(string propertyName, object val)
        {
            System.Xml.XmlNode Child = xmlDoc.CreateNode("element", propertyName, "");
            // A null value is written as the text null with no Type attribute; otherwise Type
            // holds the runtime type's full name. When called with two string arguments, overload
            // resolution picks AppendValue(string, string) instead, so a string value needs a cast
            // to object to reach this overload.
            if (val == null)
            {
                Child.InnerText = "null";
            }
            else
            {
                Child.InnerText = val.ToString();
                System.Xml.XmlAttribute Attr = xmlDoc.CreateAttribute("Type");
                Attr.Value = val.GetType().FullName;
                Child.Attributes.Append(Attr);
            }
            RootNode.AppendChild(Child);
        }

        /// <summary>
        /// 附加一个子节点(属性树)
        /// </summary>
        /// <param name="obj">对象实例</param>
        /// <param name="propertyName">属性的Name</param>
        public void AppendValue(object obj, string propertyName)
        {
            System.Xml.XmlNode Child = null;
            // Compared by reference. A different object gets a new Object element, typed with its
            // full type name, appended to the document element itself rather than to the current
            // RootNode, and that element becomes the insertion point. Repeated calls with the same
            // instance add to the same element.
            if (xmlObj != obj)
            {
                Child = xmlDoc.CreateNode("element", "Object", "");
                xmlObj = obj;
                System.Xml.XmlAttribute Attr = xmlDoc.CreateAttribute("Type");
                Attr.Value = xmlObj.GetType().FullName;
                Child.Attributes.Append(Attr);
                RootNode = xmlDoc.DocumentElement.AppendChild(Child);
            }
            Child = xmlDoc.CreateNode("element", propertyName, "");
            System.Reflection.PropertyInfo PropertyInfo = xmlObj.GetType().GetProperty(propertyName);
            // Enums are stored as their integer value, so a member whose underlying value is 2 is
            // written as 2, not as its name. Booleans are stored as 1 or 0 through
            // Convert.ToInt32.
            if (PropertyInfo.PropertyType.IsEnum)
            {
                Child.InnerText = Convert.ToInt32(PropertyInfo.GetValue(xmlObj, null)).ToString();
            }
            else if (PropertyInfo.PropertyType.FullName.ToLower() == "system.boolean") //获取布尔值
            {
                Child.InnerText = Convert.ToInt32(PropertyInfo.GetValue(xmlObj, null)).ToString();
            }
            else
            {
                // Other types go through their TypeConverter. When the converter cannot produce a
                // string, the value's own Name property is read instead, which throws if the value
                // is null or has no Name.
                TypeConverter converter = TypeDescriptor.GetConverter(PropertyInfo.PropertyType);

                if (converter.CanConvertTo(typeof(string)))
                {
                    Child.InnerText = converter.ConvertTo(PropertyInfo.GetValue(xmlObj, null), typeof(string)).ToString();
                }
                else
                {
                    object propertyValue = PropertyInfo.GetValue(xmlObj, null);
                    Child.InnerText = PropertyInfo.GetValue(xmlObj, null).GetType().GetProperty("Name").GetValue(propertyValue, null).ToString();
                }
            }
            // Type records the declared property type, not the runtime type of the value.
            System.Xml.XmlAttribute Attr1 = xmlDoc.CreateAttribute("Type");
            Attr1.Value = PropertyInfo.PropertyType.FullName;
            Child.Attributes.Append(Attr1);

            RootNode.AppendChild(Child);
        }
        /// <summary>
        /// 附加一个属性(结构树)
        /// </summary>
        /// <param name="propertyName">属性的Name</param>
        /// <param name="ViewName">显示的名称</param>
        public void AppendValue(string propertyName, string ViewName)
        {
            System.Xml.XmlNode Child = xmlDoc.CreateNode("element", ViewName, "");
            System.Reflection.PropertyInfo Info = xmlObj.GetType().GetProperty(propertyName);
            Child.InnerText = Info.GetValue(xmlObj, null).ToString();
            RootNode.AppendChild(Child);
        }
        /// <summary>
        /// 附加一个子节点(属性树)
        /// </summary>
        /// <param name="obj">对象实例</param>
        /// <param name="propertyName">属性的Name</param>
        /// <param name="ViewName">显示的名称</param>
        public void AppendValue(object obj, string propertyName, string ViewName)
        {
            System.Xml.XmlNode Child = null;
            // Opens a new Object element the same way as AppendValue(object, string), but writes
            // the value with ToString and adds no Type attribute to the property element.
            if (xmlObj != obj)
            {
                Child = xmlDoc.CreateNode("element", "Object", "");
                xmlObj = obj;
                System.Xml.XmlAttribute Attr = xmlDoc.CreateAttribute("Type");
                Attr.Value = xmlObj.GetType().FullName;
                Child.Attributes.Append(Attr);
                RootNode = xmlDoc.DocumentElement.AppendChild(Child);
            }
            Child = xmlDoc.CreateNode("element", ViewName, "");
            System.Reflection.PropertyInfo PropertyInfo = xmlObj.GetType().GetProperty(propertyName);
            Child.InnerText = PropertyInfo.GetValue(xmlObj, null).ToString();

            RootNode.AppendChild(Child);
        }

        public void ChildValue_Begin(object childObject)
        {
            System.Reflection.PropertyInfo childObjectName = childObject.GetType().GetProperty("Name");
            System.Xml.XmlNode Child = null;
            // Both branches build the same element; only an object with a Name property gets the
            // Name attribute.
            if (childObjectName == null)
            {
                Child = xmlDoc.CreateNode("element", "Object", "");
            }
            else
            {
                Child = xmlDoc.CreateNode("element", "Object", "");
                System.Xml.XmlAttribute Attr = xmlDoc.CreateAttribute("Name");
                Attr.Value = childObjectName.GetValue(childObject, null).ToString();
                Child.Attributes.Append(Attr);
            }
            // The new element is nested under the current insertion point and stays the insertion
            // point until ChildValue_End.
            RootNode.AppendChild(Child);
            RootNode = Child;
        }
        public void ChildValue_Begin(string Name)
        {
            // Same nesting as the object overload, with the element named by the caller.
            System.Xml.XmlNode Child = xmlDoc.CreateNode("element", Name, "");

            RootNode.AppendChild(Child);
            RootNode = Child;
        }
        /// <summary>
        /// Writes the given name, type text and value as they are, without reflection.
        /// </summary>
        public void ChildValue_Get(string propertyName,string propertyType,string propertyVal)
        {
            System.Xml.XmlNode propertyChild = xmlDoc.CreateNode("element", propertyName, "");
            propertyChild.InnerText = propertyVal;
            System.Xml.XmlAttribute Attr = xmlDoc.CreateAttribute("Type");
            Attr.Value = propertyType;
            propertyChild.Attributes.Append(Attr);

            RootNode.AppendChild(propertyChild);
        }
        public void ChildValue_Get(string propertyName, object childObject)
        {
            System.Xml.XmlNode propertyChild = xmlDoc.CreateNode("element", propertyName, "");
            System.Reflection.PropertyInfo propertyInfo = childObject.GetType().GetProperty(propertyName);
            TypeConverter converter = TypeDescriptor.GetConverter(propertyInfo.PropertyType);

            // Same conversion as the fallback path of AppendValue(object, string), reading from
            // childObject instead of xmlObj. Enums and booleans have no special case here and also
            // go through their TypeConverter.
            if (converter.CanConvertTo(typeof(string)))
            {
                propertyChild.InnerText = converter.ConvertTo(propertyInfo.GetValue(childObject, null), typeof(string)).ToString();
            }
            else
            {
                object propertyValue = propertyInfo.GetValue(childObject, null);
                propertyChild.InnerText = propertyInfo.GetValue(childObject, null).GetType().GetProperty("Name").GetValue(propertyValue, null).ToString();
            }
            System.Xml.XmlAttribute Attr1 = xmlDoc.CreateAttribute("Type");
            Attr1.Value = propertyInfo.PropertyType.FullName;
            propertyChild.Attributes.Append(Attr1);

            RootNode.AppendChild(propertyChild);
        }
        /// <summary>
        /// 附加一个属性(结构树)
        /// </summary>
        /// <param name="propertyName">属性的Name</param>
        /// <param name="ViewName">显示的名称</param>
        /// <param name="childObject">属性所在的对象实例</param>
        public void ChildValue_Get(string propertyName, string ViewName, object childObject)
        {
            System.Xml.XmlNode ChildProperty = xmlDoc.CreateNode("element", ViewName, "");
            System.Reflection.PropertyInfo propertyInfo = childObject.GetType().GetProperty(propertyName);
            ChildProperty.InnerText = propertyInfo.GetValue(childObject, null).ToString();
            RootNode.AppendChild(ChildProperty);
        }

        public void ChildValue_End()
        {
            // Moves the insertion point back to the parent. Use one call per ChildValue_Begin;
            // otherwise later values land at the wrong depth, and an extra call at the root leaves
            // RootNode as the document node.
            RootNode = RootNode.ParentNode;
        }

        /// <summary>
        /// 保存当前Xml文档
        /// </summary>
        /// <param name="FileName">文件名</param>
        public void SaveDoc(string FileName)
        {
            if (System.IO.File.Exists(FileName))
            {
                System.IO.File.Delete(FileName);
            }
            xmlDoc.Save(FileName);
            // Through this XMLDefine reference the new Dispose runs and drops the document, so
            // CreateNewDoc must be called again before any further writing or reading.
            this.Dispose();
        }

        public void SaveDoc(System.IO.Stream s)
        {
            xmlDoc.Save(s);
            this.Dispose();
        }

        public void CreateNewDoc(System.IO.Stream s)
        {
            xmlDoc = new System.Xml.XmlDocument();
            // With XmlResolver null, external references such as a DTD are not fetched while
            // loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(s);
        }
        public void CreateNewDoc(string filename)
        {
            xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(filename);
        }
        /// <summary>
        /// 根据对象实例获取此实例的字符型标记
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string GetStrValue(object obj)
        {
            // Finds the Object element directly under the root whose Name attribute equals the
            // object's Name property, then flattens it with ObjectValue. An object without a Name
            // property, or one with no matching element, gives an empty string.
            System.Reflection.PropertyInfo objName = obj.GetType().GetProperty("Name");
            if (objName == null) return string.Empty;
            System.Xml.XmlNode xn = xmlDoc.SelectSingleNode("/Object/Object[@Name=" + XPathLiteral(objName.GetValue(obj, null).ToString()) + "]");
            if (xn == null) return string.Empty;
            string objValue = string.Empty;
            ObjectValue(xn, ref objValue);
            return objValue;
        }

        /// <summary>
        /// 根据对象实例获取此实例的XmlNode
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public System.Xml.XmlNode GetValue(object obj)
        {
            System.Reflection.PropertyInfo objName = obj.GetType().GetProperty("Name");
            if (objName == null) return null;
            // When several elements share the name, only the first match is returned.
            return xmlDoc.SelectSingleNode("/Object/Object[@Name=" + XPathLiteral(objName.GetValue(obj, null).ToString()) + "]");
        }

        /// <summary>
        /// Quotes a value as an XPath string literal, which has no escape syntax. Without an
        /// apostrophe it uses single quotes. With an apostrophe but no double quote it uses double
        /// quotes, so it's becomes "it's". With both, the text is split at each apostrophe and
        /// rejoined with concat, so a'b"c becomes concat('a',"'",'b"c').
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value.IndexOf('\'') < 0)
            {
                return "'" + value + "'";
            }
            if (value.IndexOf('"') < 0)
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// 解析字符标记获取一个实例的属性组合
        /// </summary>
        /// <param name="xn"></param>
        /// <param name="retValue"></param>
        private void ObjectValue(System.Xml.XmlNode xn, ref string retValue)
        {
            // Flattens a subtree into "name.value;" pairs. Named from the parent element, and a
            // text child gives its text. For example <Width>10</Width> adds "Width.10;", and an
            // empty <Width/> adds "Width.;".
            if (xn.HasChildNodes)
            {
                for (int i = 0; i < xn.ChildNodes.Count; i++)
                {
                    // Attributes are not child nodes, so the Name and Type attributes never appear
                    // in the flattened result.
                    if (xn.ChildNodes[i].HasChildNodes || xn.ChildNodes[i] is System.Xml.XmlElement)
                    {
                        ObjectValue(xn.ChildNodes[i], ref retValue);
                    }
                    else
                    {
                        retValue += xn.Name + "." + xn.ChildNodes[i].Value + ";";
                    }
                }
            }
            else
            {
                retValue += xn.Name + "." + xn.Value + ";";
            }
        }

        /// <summary>
        /// Hides Component.Dispose instead of overriding it. Only calls through an XMLDefine
        /// reference reach it, and it clears fields without running Dispose(bool); calls through
        /// Component or IDisposable take the base path instead.
        /// </summary>
        public new void Dispose()
        {
            RootNode = null;
            xmlE = null;
            xmlDoc = null;
            xmlObj = null;
        }

        public bool Next()
        {
            // Each call resets the child cursor so that Read starts at the first child of the
            // newly selected element. With two root children, calls return true, true, then false
            // with nodeIndex back at -1, so the following call starts over.
            subIndex = -1;
            if (xmlDoc.DocumentElement.HasChildNodes)
            {
                if (nodeIndex < xmlDoc.DocumentElement.ChildNodes.Count - 1)
                {
                    nodeIndex++;
                    return true;
                }
                else
                {
                    nodeIndex = -1;
                    return false;
                }
            }
            return false;
        }

        public bool Read(ref string Name,ref string Val,ref bool SubNode)
        {
            // Needs a prior Next that returned true, so nodeIndex points at an element. Name, Val
            // and SubNode are set only when true is returned; after the last child, subIndex goes
            // back to -1 and false is returned.
            if (subIndex < xmlDoc.DocumentElement.ChildNodes[nodeIndex].ChildNodes.Count - 1)
            {
                subIndex++;
                Name = xmlDoc.DocumentElement.ChildNodes[nodeIndex].ChildNodes[subIndex].Name;
                // An element with more than one child node, or with a child element, is returned as
                // raw XML and flagged as a subnode. With one text child, only its text is returned.
                if (xmlDoc.DocumentElement.ChildNodes[nodeIndex].ChildNodes[subIndex].ChildNodes.Count > 1 || xmlDoc.DocumentElement.ChildNodes[nodeIndex].ChildNodes[subIndex].FirstChild is System.Xml.XmlElement)
                {
                    Val = xmlDoc.DocumentElement.ChildNodes[nodeIndex].ChildNodes[subIndex].OuterXml;
                    SubNode = true;
                }
                else
                {
                    Val = xmlDoc.DocumentElement.ChildNodes[nodeIndex].ChildNodes[subIndex].InnerText;
                    SubNode = false;
                }
                return true;
            }
            else
            {
                subIndex = -1;
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The designer container is disposed only on explicit disposal; the XML fields are
            // cleared only by the new Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
