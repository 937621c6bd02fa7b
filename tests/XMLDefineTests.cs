/*
 * Writes objects to XML with XMLDefine and reads them back from a stream. It checks which values
 * come back as plain text and which as raw XML. Writing starts with CreateNewDoc, appends values
 * and child nodes, then saves. Reading loads a stream; Next then steps to each object and Read
 * returns its values one at a time.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Layer;
using WfShape;
using Xunit;

namespace Tests
{
    public class XMLDefineTests
    {
        public class Item
        {
            public string Name { get; set; }
            public ShapeStyle Style { get; set; }
            public bool Visible { get; set; }
            public Color Back { get; set; }
        }

        [Fact]
        public void ObjectsWrittenAreReadBackWithNextAndRead()
        {
            Item a = new Item { Name = "a", Style = ShapeStyle.State, Visible = true, Back = Color.Red };
            XMLDefine w = new XMLDefine();
            w.CreateNewDoc();
            // Writes the named properties of a. The item appended later, with another Name, shows
            // up as a second object when read.
            foreach (string p in new[] { "Name", "Style", "Visible", "Back" })
                w.AppendValue(a, p);
            w.AppendValue("Extra", (object)5);
            // Between ChildValue_Begin and ChildValue_End, each ChildValue_Get adds a typed child
            // element. The whole group is read back as one XML value flagged as sub.
            w.ChildValue_Begin("Points");
            w.ChildValue_Get("P", "System.Int32", "1");
            w.ChildValue_Get("P", "System.Int32", "2");
            w.ChildValue_End();
            // 没有 Name 属性的对象，只含一个属性节点
            w.ChildValue_Begin((object)new Point(1, 2));
            w.ChildValue_Get("P", "System.Int32", "3");
            w.ChildValue_End();
            w.AppendValue(new Item { Name = "b" }, "Name");
            MemoryStream ms = new MemoryStream();
            w.SaveDoc(ms);

            XMLDefine r = new XMLDefine();
            // The stream is rewound before loading, because writing left its position at the end.
            ms.Position = 0;
            r.CreateNewDoc(ms);
            List<string> read = new List<string>();
            string name = null, val = null;
            bool sub = false;
            // Each Next pass reads one object, and the "|" marks where that object ends.
            while (r.Next())
            {
                while (r.Read(ref name, ref val, ref sub))
                    read.Add(name + "=" + val + (sub ? " (sub)" : ""));
                read.Add("|");
            }
            // 枚举与布尔按整数写；含多个子节点或子元素的节点以XML原文返回
            Assert.Equal(new[] { "Name=a", "Style=2", "Visible=1", "Back=Red", "Extra=5",
                "Points=<Points><P Type=\"System.Int32\">1</P><P Type=\"System.Int32\">2</P></Points> (sub)",
                "Object=<Object><P Type=\"System.Int32\">3</P></Object> (sub)", "|",
                "Name=b", "|" }, read);
            // 读完后 Next 复位，可再次从头读
            Assert.True(r.Next());
            Assert.True(r.Read(ref name, ref val, ref sub));
            Assert.Equal("a", val);
        }

        [Fact]
        public void DocumentWithDeclaration_IsReadAndEmptyPropertiesKeepTheirNames()
        {
            XMLDefine r = new XMLDefine();
            r.CreateNewDoc(new MemoryStream(Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><Object><Object Name=\"e\"><Empty /><W>10</W></Object></Object>")));
            string name = null, val = null;
            bool sub = false;
            Assert.True(r.Next());
            Assert.True(r.Read(ref name, ref val, ref sub));
            Assert.Equal("Empty", name);
            // For the object named e, GetStrValue joins name.value pairs with semicolons and keeps
            // Empty with no value.
            Assert.Equal("Empty.;W.10;", r.GetStrValue(new Item { Name = "e" }));
        }
    }
}
