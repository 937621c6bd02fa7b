/*
 * Tests for exporting a workflow drawing to an XML drawing file and importing it back. Manager
 * wires LoadShape to WorkFlowManager.CreateShape, so an import rebuilds shapes through the same
 * code that draws them by hand. Elements, Joints and Nodes each turn a definition into sorted
 * strings: every element with its geometry and counts, every line joint with its ports, and every
 * node with its type and text. Because the strings are sorted, two flows compare equal regardless
 * of dictionary order, while ids must still match exactly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Layer;
using WorkFlowDefinition;
using Xunit;

namespace Tests
{
    public class VisioTests
    {
        /// <summary>
        /// 与 Layer 相同：LoadShape 交给 WorkFlowManager.CreateShape
        /// </summary>
        static WorkFlowManager Manager(ProcessDefinition pd)
        {
            // The identity function is passed straight through, as the layer does.
            WorkFlowManager wfm = new WorkFlowManager(p => p);
            wfm.ProcDef = pd;
            pd.LoadShape += (s, ht) => wfm.CreateShape(ht);
            return wfm;
        }

        static string[] Elements(ProcessDefinition pd)
        {
            // One string per element; a Line also carries all its points, so a changed route shows
            // up as a difference.
            return pd.GraphElement.Values.Select(bs => string.Join("|", bs.NodeID, bs.GetType().Name, bs.Stepstyle, bs.DrawStyle,
                bs.Name, bs.Text, bs.LeftD, bs.TopD, bs.Width, bs.Height, bs.InCount, bs.OutCount,
                bs is Line ? string.Join(";", ((Line)bs).Points) : "")).OrderBy(s => s).ToArray();
        }

        static string[] Joints(ProcessDefinition pd)
        {
            // One string per joint, prefixed with its line's id, so joints are compared together
            // with the line they belong to.
            return pd.GraphRelation.SelectMany(kv => kv.Value.Select(j => string.Join("|", kv.Key, j.LineID, j.LinePort, j.LinePoint,
                j.ShapeID, j.ShapePort, j.ShapePoint))).OrderBy(s => s).ToArray();
        }

        static string[] Nodes(ProcessDefinition pd)
        {
            return pd.GraphNode.Values.Select(n => string.Join("|", n.NodeID, n.GetType().Name, n.StepType, n.Name, n.Text))
                .OrderBy(s => s).ToArray();
        }

        [Fact]
        public void ExportThenImportGivesTheSameFlow()
        {
            ProcessDefinition pd = new ProcessDefinition(Guid.Empty, null);
            WorkFlowManager wfm = Manager(pd);
            Guid start = wfm.CreateShape(0, 200, 20);
            wfm.CreateShape(-1, 225, 65);       // 起点落在开始步骤内，自动连接
            wfm.CreateShape(1, 175, 200);       // 分支，带三条已连接的线
            wfm.CreateShape(3, 40, 300);
            wfm.CreateShape(4, 260, 300);
            wfm.CreateShape(2, 175, 420);       // 合并
            wfm.CreateShape(14, 200, 560);
            // At least seven relations show that the automatic connections were made before
            // export.
            Assert.True(pd.GraphRelation.Count >= 7);
            string file = Path.GetTempFileName();
            pd.ExportToVisio(file);

            ProcessDefinition pd2 = new ProcessDefinition(Guid.Empty, null);
            Manager(pd2);
            List<Guid> next = new List<Guid>();
            List<int> progress = new List<int>();
            pd2.CreateNextFromVisio += id => next.Add(id);
            pd2.onCurPosChange += cur => progress.Add(cur);
            // The import must rebuild the flow in a fresh definition with the same ids, since the
            // fingerprints include NodeID.
            pd2.ImportFromVisio(file);

            Assert.Equal(Elements(pd), Elements(pd2));
            Assert.Equal(Joints(pd), Joints(pd2));
            Assert.Equal(Nodes(pd), Nodes(pd2));
            // The start step is reported first.
            Assert.Equal(start, next[0]);
            Assert.Equal(4, next.Count);        // 开始、两个单步、结束
            // Progress is reported from 1 up to 100 and never outside that range.
            Assert.Equal(1, progress.First());
            Assert.Equal(100, progress.Last());
            Assert.True(progress.All(p => p >= 1 && p <= 100));
        }

        /// <summary>
        /// Visio 自己画的图：没有唯一标识与步骤类型单元格，直线带旋转角，一端粘到整个形状、一端粘到连接点
        /// </summary>
        [Fact]
        public void DrawingFromVisioImportsAsSingleSteps()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, @"<?xml version='1.0'?>
<VisioDocument xmlns='http://schemas.microsoft.com/visio/2003/core'><Pages><Page ID='0'>
<PageSheet><PageProps><PageHeight Unit='IN'>11</PageHeight></PageProps></PageSheet>
<Shapes>
<Shape ID='1' NameU='Process'><XForm><PinX>1</PinX><PinY>9.5</PinY><Width>1</Width><Height>1</Height></XForm><Text>A</Text></Shape>
<Shape ID='2' NameU='Process.2'><XForm><PinX>1</PinX><PinY>7.5</PinY><Width>1</Width><Height>1</Height></XForm></Shape>
<Shape ID='3'><XForm><PinX>1</PinX><PinY>8.5</PinY><Width>1</Width><Height>0</Height><LocPinX>0.5</LocPinX><LocPinY>0</LocPinY><Angle>-1.5707963267949</Angle></XForm>
<XForm1D><BeginX>1</BeginX><BeginY>9</BeginY><EndX>1</EndX><EndY>8</EndY></XForm1D>
<Geom IX='0'><MoveTo IX='1'><X>0</X><Y>0</Y></MoveTo><LineTo IX='2'><X>1</X><Y>0</Y></LineTo></Geom></Shape>
</Shapes>
<Connects><Connect FromSheet='3' FromCell='BeginX' FromPart='9' ToSheet='1' ToCell='PinX' ToPart='3'/>
<Connect FromSheet='3' FromCell='EndX' FromPart='12' ToSheet='2' ToCell='Connections.X3' ToPart='102'/></Connects>
</Page></Pages></VisioDocument>");
            ProcessDefinition pd = new ProcessDefinition(Guid.Empty, null);
            Manager(pd);
            pd.ImportFromVisio(file);

            Shape a = (Shape)pd.GraphElement.Values.Single(bs => bs.Name == "Process");
            Shape b = (Shape)pd.GraphElement.Values.Single(bs => bs.Name == "Process.2");
            Line l = pd.GraphElement.Values.OfType<Line>().Single();
            // Assumes 96 pixels per inch with y flipped against the 11 in page height. Left is (1
            // − 0.5) × 96 = 48, and top is (11 − 9.5 − 0.5) × 96 = 96.
            Assert.Equal(new Point(48, 96), a.Location);
            Assert.Equal("A", a.Text);
            // Shapes without a step-type cell become draw style 3 and State style, and their nodes
            // become RealNode Task steps.
            Assert.True(a.DrawStyle == 3 && b.DrawStyle == 3 && a.Stepstyle == ShapeStyle.State);
            Assert.Equal(NodeType.Task, pd.GraphNode[a.NodeID].StepType);
            Assert.IsType<RealNode>(pd.GraphNode[b.NodeID]);
            // The line's ends are taken from BeginX/BeginY and EndX/EndY, not from its rotated
            // geometry: y is (11 − 9) × 96 = 192 and (11 − 8) × 96 = 288, both at x 96.
            Assert.Equal(new[] { new Point(96, 192), new Point(96, 288) }, l.Points);
            // The begin end, glued to the whole of A, gets shape port 1 and point 1; the end glued
            // to the connection cell X3 on B gets port 0 and point 2.
            Assert.Equal(new[] { "0|0|" + a.NodeID + "|1|1", "1|1|" + b.NodeID + "|0|2" },
                pd.GraphRelation[l.NodeID].Select(j => string.Join("|", j.LinePort, j.LinePoint, j.ShapeID, j.ShapePort, j.ShapePoint)).OrderBy(s => s));
            Assert.True(a.OutCount == 1 && b.InCount == 1 && l.InCount == 1 && l.OutCount == 1);
        }

        [Fact]
        public void FileThatIsNoDrawingLeavesTheFlow()
        {
            ProcessDefinition pd = new ProcessDefinition(Guid.Empty, null);
            WorkFlowManager wfm = Manager(pd);
            wfm.CreateShape(0, 200, 20);
            wfm.CreateShape(14, 200, 300);
            string[] before = Elements(pd);
            string text = Path.GetTempFileName(), xml = Path.GetTempFileName();
            File.WriteAllText(text, "not a drawing");
            File.WriteAllText(xml, "<Object><Kind>Line</Kind></Object>");
            foreach (string f in new[] { text, xml })
            {
                // Both plain text and XML that is not a drawing must raise FormatException before
                // anything is added to or removed from the flow.
                Assert.Throws<FormatException>(() => pd.ImportFromVisio(f));
                Assert.Equal(before, Elements(pd));
                Assert.Equal(2, pd.GraphNode.Count);
            }
        }
    }
}
