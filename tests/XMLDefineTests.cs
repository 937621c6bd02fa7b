using System.Collections.Generic;
using System.Drawing;
using System.IO;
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
            foreach (string p in new[] { "Name", "Style", "Visible", "Back" })
                w.AppendValue(a, p);
            w.AppendValue("Extra", (object)5);
            w.ChildValue_Begin("Points");
            w.ChildValue_Get("P", "System.Int32", "1");
            w.ChildValue_Get("P", "System.Int32", "2");
            w.ChildValue_End();
            w.AppendValue(new Item { Name = "b" }, "Name");
            MemoryStream ms = new MemoryStream();
            w.SaveDoc(ms);

            XMLDefine r = new XMLDefine();
            ms.Position = 0;
            r.CreateNewDoc(ms);
            List<string> read = new List<string>();
            string name = null, val = null;
            bool sub = false;
            while (r.Next())
            {
                while (r.Read(ref name, ref val, ref sub))
                    read.Add(name + "=" + val + (sub ? " (sub)" : ""));
                read.Add("|");
            }
            // 枚举与布尔按整数写；含多个子节点的节点以XML原文返回
            Assert.Equal(new[] { "Name=a", "Style=2", "Visible=1", "Back=Red", "Extra=5",
                "Points=<Points><P Type=\"System.Int32\">1</P><P Type=\"System.Int32\">2</P></Points> (sub)", "|",
                "Name=b", "|" }, read);
            // 读完后 Next 复位，可再次从头读
            Assert.True(r.Next());
            Assert.True(r.Read(ref name, ref val, ref sub));
            Assert.Equal("a", val);
        }
    }
}
