/*
 * Converts the flow's shapes, lines and joints to and from a Visio XML drawing. Export gives each
 * element a Visio sheet number and writes the steps before the lines, so that each line can glue
 * its ends to already-numbered steps. Import first reads every sheet into a Hashtable with the
 * same keys as file loading, together with a list of joints; only then does it clear the flow.
 * After that it rebuilds the flow through the LoadShape event, LoadNode and m_GraphRelation, and
 * finally raises CreateNextFromVisio for each step. All XML is written in the core Visio namespace
 * through the small Visio* helpers, which the import's XPath also uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace WorkFlowDefinition
{
    /// <summary>
    /// Visio XML 绘图（.vdx，2003 架构）的导出与导入。
    /// 坐标：画布为像素、原点在左上；Visio 为英寸、原点在左下，按每英寸 96 像素换算，
    /// 页高取整英寸并写入文件，导入时按文件中的页高换回，往返无误差。
    /// </summary>
    public partial class ProcessDefinition
    {
        #region Visio

        /// <summary>
        /// Every element is created in this namespace by VisioAppend, and the import binds the
        /// prefix v to it.
        /// </summary>
        private const string VisioNs = "http://schemas.microsoft.com/visio/2003/core";
        /// <summary>
        /// Example: a shape 192 px wide is written as Width 2 inches.
        /// </summary>
        private const double VisioDpi = 96.0;
        /// <summary>
        /// 保存步骤类型（图元的 DrawStyle）的用户自定义单元格
        /// </summary>
        private const string VisioStepCell = "StepType";

        /// <summary>
        /// 导出为 Visio 绘图：步骤为二维形状（位置、大小、椭圆或矩形几何、文本，步骤类型在用户单元格），
        /// 连线为一维连接线，两端按连接关系粘附到形状的连接点（Connects）
        /// </summary>
        public void ExportToVisio(string fileName)
        {
            // The page size is the smallest whole number of inches that holds every element, with
            // a minimum of 1. Example: LeftD 100 plus Width 150 gives 250/96 ≈ 2.6, so the page is
            // 3 inches wide.
            int pw = 1, ph = 1;
            foreach (BaseShape bs in m_GraphElement.Values)
            {
                pw = Math.Max(pw, (int)Math.Ceiling((bs.LeftD + bs.Width) / VisioDpi));
                ph = Math.Max(ph, (int)Math.Ceiling((bs.TopD + bs.Height) / VisioDpi));
            }
            // The page height in pixels is used to flip Y. Example: 3 inches gives 288 px.
            int pageH = (int)(ph * VisioDpi);

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement page = VisioAppend(VisioAppend(VisioAppend(doc, "VisioDocument"), "Pages"), "Page");
            page.SetAttribute("ID", "0");
            page.SetAttribute("NameU", "Page-1");
            XmlElement props = VisioAppend(VisioAppend(page, "PageSheet"), "PageProps");
            VisioCell(props, "PageWidth", pw, null).SetAttribute("Unit", "IN");
            VisioCell(props, "PageHeight", ph, null).SetAttribute("Unit", "IN");
            XmlElement shapes = VisioAppend(page, "Shapes");
            XmlElement connects = VisioAppend(page, "Connects");

            // Visio 的形状编号，先编步骤再编连线
            Dictionary<Guid, int> ids = new Dictionary<Guid, int>();
            // Steps are numbered first because the Connect rows of a line look up ids[j.ShapeID];
            // if a step were not yet numbered, that lookup would throw.
            List<BaseShape> order = new List<BaseShape>();
            foreach (BaseShape bs in m_GraphElement.Values)
            {
                if (bs is Shape)
                {
                    order.Add(bs);
                }
            }
            foreach (BaseShape bs in m_GraphElement.Values)
            {
                if (bs is Line)
                {
                    order.Add(bs);
                }
            }

            foreach (BaseShape bs in order)
            {
                // Sheet IDs run from 1 in the order of the list.
                int id = ids.Count + 1;
                ids.Add(bs.NodeID, id);
                XmlElement sh = VisioAppend(shapes, "Shape");
                sh.SetAttribute("ID", id.ToString());
                if (!string.IsNullOrEmpty(bs.Name))
                {
                    sh.SetAttribute("NameU", bs.Name);
                    sh.SetAttribute("Name", bs.Name);
                }
                sh.SetAttribute("Type", "Shape");
                // The NodeID is written as an upper-case braced GUID, and import reads it back
                // from this attribute to keep the same NodeID.
                sh.SetAttribute("UniqueID", bs.NodeID.ToString("B").ToUpperInvariant());

                Line line = bs as Line;
                if (line == null)
                {
                    double w = bs.Width / VisioDpi, h = bs.Height / VisioDpi;
                    XmlElement xf = VisioAppend(sh, "XForm");
                    // The pin is the shape centre in inches, with Y measured from the page bottom.
                    // Example: TopD 50, Height 40 and pageH 288 give PinY = (288 − 50 − 20)/96 ≈
                    // 2.271.
                    VisioCell(xf, "PinX", (bs.LeftD + bs.Width / 2.0) / VisioDpi, null);
                    VisioCell(xf, "PinY", (pageH - bs.TopD - bs.Height / 2.0) / VisioDpi, null);
                    VisioCell(xf, "Width", w, null);
                    VisioCell(xf, "Height", h, null);
                    // The local pin sits at half the size, and its formula keeps it there if the
                    // shape is resized in Visio.
                    VisioCell(xf, "LocPinX", w / 2, "Width*0.5");
                    VisioCell(xf, "LocPinY", h / 2, "Height*0.5");
                    VisioUser(sh, bs.DrawStyle);
                    // 连接点 IX 与 ConnectPoints 的下标相同
                    Point[] cps = bs.ConnectPoints;
                    for (int i = 0; i < cps.Length; i++)
                    {
                        XmlElement cn = VisioAppend(sh, "Connection");
                        cn.SetAttribute("IX", i.ToString());
                        // Connection points are stored relative to the shape's bottom-left corner,
                        // with Y flipped against the shape bottom TopD + Height.
                        VisioCell(cn, "X", (cps[i].X - bs.LeftD) / VisioDpi, null);
                        VisioCell(cn, "Y", (bs.TopD + bs.Height - cps[i].Y) / VisioDpi, null);
                    }
                    XmlElement geom = VisioAppend(sh, "Geom");
                    geom.SetAttribute("IX", "0");
                    // Start and End steps get an ellipse centred at (w/2, h/2), with its other two
                    // points at the right-edge middle (w, h/2) and the top middle (w/2, h). All
                    // other steps get a closed rectangle.
                    if (bs.Stepstyle == ShapeStyle.Start || bs.Stepstyle == ShapeStyle.End)
                    {
                        XmlElement el = VisioAppend(geom, "Ellipse");
                        el.SetAttribute("IX", "1");
                        VisioCell(el, "X", w / 2, null);
                        VisioCell(el, "Y", h / 2, null);
                        VisioCell(el, "A", w, null);
                        VisioCell(el, "B", h / 2, null);
                        VisioCell(el, "C", w / 2, null);
                        VisioCell(el, "D", h, null);
                    }
                    else
                    {
                        // Five points close the rectangle by returning to (0, 0). Rows are
                        // numbered 1 to 5, and the first row is a MoveTo.
                        double[] xs = { 0, w, w, 0, 0 }, ys = { 0, 0, h, h, 0 };
                        for (int i = 0; i < xs.Length; i++)
                        {
                            VisioGeomRow(geom, i == 0 ? "MoveTo" : "LineTo", i + 1, xs[i], ys[i]);
                        }
                    }
                }
                else
                {
                    List<Point> pts = line.Points;
                    // Only the first and last points place the line. Width and Height become
                    // negative when the end lies left of or below the start.
                    Point b = pts[0], e = pts[pts.Count - 1];
                    double bx = b.X / VisioDpi, by = (pageH - b.Y) / VisioDpi;
                    double ex = e.X / VisioDpi, ey = (pageH - e.Y) / VisioDpi;
                    XmlElement xf = VisioAppend(sh, "XForm");
                    VisioCell(xf, "PinX", (bx + ex) / 2, null);
                    VisioCell(xf, "PinY", (by + ey) / 2, null);
                    VisioCell(xf, "Width", ex - bx, null);
                    VisioCell(xf, "Height", ey - by, null);
                    VisioCell(xf, "LocPinX", (ex - bx) / 2, "Width*0.5");
                    VisioCell(xf, "LocPinY", (ey - by) / 2, "Height*0.5");
                    XmlElement x1 = VisioAppend(sh, "XForm1D");
                    string[] glue = new string[2];
                    Relation rel;
                    if (m_GraphRelation.TryGetValue(line.NodeID, out rel))
                    {
                        foreach (Joint j in rel)
                        {
                            // LinePort 0 marks the begin end; any other value is treated as the
                            // end end.
                            int port = j.LinePort == 0 ? 0 : 1;
                            // Connection row numbers start at 1 while IX starts at 0. Example:
                            // ShapePoint 2 refers to Connections.X3 and Y3.
                            string to = "Sheet." + ids[j.ShapeID] + "!Connections.";
                            string row = (j.ShapePoint + 1).ToString();
                            glue[port] = "PAR(PNT(" + to + "X" + row + "," + to + "Y" + row + "))";
                            XmlElement c = VisioAppend(connects, "Connect");
                            c.SetAttribute("FromSheet", id.ToString());
                            c.SetAttribute("FromCell", port == 0 ? "BeginX" : "EndX");
                            // The part is chosen by the same begin/end test as FromCell, so one
                            // Connect is written per joint.
                            c.SetAttribute("FromPart", port == 0 ? "9" : "12");
                            c.SetAttribute("ToSheet", ids[j.ShapeID].ToString());
                            c.SetAttribute("ToCell", "Connections.X" + row);
                            // ToPart is 100 plus the point index, and import subtracts the 100
                            // again.
                            c.SetAttribute("ToPart", (100 + j.ShapePoint).ToString());
                        }
                    }
                    // An end without a joint keeps a null formula, so its cell gets no F attribute
                    // and is written as a plain value.
                    VisioCell(x1, "BeginX", bx, glue[0]);
                    VisioCell(x1, "BeginY", by, glue[0]);
                    VisioCell(x1, "EndX", ex, glue[1]);
                    VisioCell(x1, "EndY", ey, glue[1]);
                    VisioUser(sh, bs.DrawStyle);
                    XmlElement geom = VisioAppend(sh, "Geom");
                    geom.SetAttribute("IX", "0");
                    VisioCell(geom, "NoFill", 1, null);
                    for (int i = 0; i < pts.Count; i++)
                    {
                        // Path points are relative to the first point, with Y flipped so that up
                        // is positive. The first row is MoveTo (0, 0).
                        VisioGeomRow(geom, i == 0 ? "MoveTo" : "LineTo", i + 1, (pts[i].X - b.X) / VisioDpi, (b.Y - pts[i].Y) / VisioDpi);
                    }
                }
                if (!string.IsNullOrEmpty(bs.Text))
                {
                    VisioAppend(sh, "Text").InnerText = bs.Text;
                }
            }
            // The whole document is written at the end, so a failure earlier in export writes no
            // file.
            doc.Save(fileName);
        }

        /// <summary>
        /// 从 Visio 绘图导入：先完整读出文件（出错时流程不变），再清空流程，
        /// 按文件载入的方式经 LoadShape 创建图元，重建步骤与连接关系，
        /// 并为各步骤引发 CreateNextFromVisio 生成转移。进度 1–100 经 onCurPosChange 报告。
        /// 没有步骤类型单元格的二维形状作为单步（类型 3）导入。
        /// </summary>
        public void ImportFromVisio(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            // Only an XML parse error is turned into FormatException. File errors pass through as
            // they are, and the flow is unchanged in either case.
            try
            {
                doc.Load(fileName);
            }
            catch (XmlException ex)
            {
                throw new FormatException("文件不是 Visio XML 绘图（.vdx）：" + ex.Message, ex);
            }
            XmlNamespaceManager nm = new XmlNamespaceManager(doc.NameTable);
            nm.AddNamespace("v", VisioNs);
            // Only the first page is read.
            XmlNode page = doc.SelectSingleNode("/v:VisioDocument/v:Pages/v:Page", nm);
            if (page == null)
            {
                throw new FormatException("文件不是 Visio XML 绘图（.vdx）：没有绘图页。");
            }
            // A missing PageHeight gives 0, which makes the Y values of every converted shape
            // negative.
            int pageH = VisioPixel(VisioValue(page, "v:PageSheet/v:PageProps/v:PageHeight", nm, 0));

            // 1.读出全部图元的属性表（键同文件载入）与连接关系
            Dictionary<string, Hashtable> tables = new Dictionary<string, Hashtable>();
            foreach (XmlNode sh in page.SelectNodes("v:Shapes/v:Shape", nm))
            {
                Hashtable ht = new Hashtable();
                XmlAttribute uid = sh.Attributes["UniqueID"];
                // A sheet without a UniqueID gets a new GUID; a malformed UniqueID throws before
                // anything is cleared.
                ht["NodeID"] = (uid == null ? Guid.NewGuid() : new Guid(uid.Value)).ToString();
                XmlAttribute nameAttr = sh.Attributes["NameU"] ?? sh.Attributes["Name"];
                ht["Name"] = nameAttr == null ? "Sheet." + sh.Attributes["ID"].Value : nameAttr.Value;
                XmlNode text = sh.SelectSingleNode("v:Text", nm);
                ht["Text"] = text == null ? "" : text.InnerText;
                // The counts start at "0" and are raised by VisioCount while the Connect rows are
                // read.
                ht["InCount"] = "0";
                ht["OutCount"] = "0";
                double pinX = VisioValue(sh, "v:XForm/v:PinX", nm, 0), pinY = VisioValue(sh, "v:XForm/v:PinY", nm, 0);
                double w = VisioValue(sh, "v:XForm/v:Width", nm, 0), h = VisioValue(sh, "v:XForm/v:Height", nm, 0);
                double locX = VisioValue(sh, "v:XForm/v:LocPinX", nm, w / 2), locY = VisioValue(sh, "v:XForm/v:LocPinY", nm, h / 2);
                bool isLine = sh.SelectSingleNode("v:XForm1D", nm) != null;
                // The cell value is cast to int, so any fraction is dropped. Lines without the
                // cell get −1.
                int drawStyle = (int)VisioValue(sh, "v:User[@NameU='" + VisioStepCell + "']/v:Value", nm, isLine ? -1 : (double)NodeType.Task);
                ht["DrawStyle"] = drawStyle.ToString();
                if (!isLine)
                {
                    ht["Stepstyle"] = ((int)VisioStepStyle(drawStyle)).ToString();
                    // The left edge is pin minus local pin. The top is the page height minus the
                    // rounded top edge. Example: PinY 2.2708, LocPinY 0.2083 and Height 0.4167
                    // give a top edge of 2.4792 in, which is 238 px; 288 − 238 = 50, the TopD that
                    // was exported.
                    ht["LeftD"] = VisioPixel(pinX - locX).ToString();
                    ht["TopD"] = (pageH - VisioPixel(pinY - locY + h)).ToString();
                }
                else
                {
                    // 折线各点：局部坐标（可带旋转角）换到页面
                    double a = VisioValue(sh, "v:XForm/v:Angle", nm, 0), cos = Math.Cos(a), sin = Math.Sin(a);
                    List<Point> pts = new List<Point>();
                    // Rows of the first Geom that have both X and Y children become points, so
                    // NoFill and similar cells are skipped.
                    foreach (XmlNode row in sh.SelectNodes("v:Geom[1]/v:*[v:X and v:Y]", nm))
                    {
                        double lx = VisioValue(row, "v:X", nm, 0) - locX, ly = VisioValue(row, "v:Y", nm, 0) - locY;
                        pts.Add(new Point(VisioPixel(pinX + lx * cos - ly * sin), pageH - VisioPixel(pinY + lx * sin + ly * cos)));
                    }
                    // With fewer than two geometry points, the line falls back to its XForm1D
                    // begin and end.
                    if (pts.Count < 2)
                    {
                        pts.Clear();
                        pts.Add(new Point(VisioPixel(VisioValue(sh, "v:XForm1D/v:BeginX", nm, 0)), pageH - VisioPixel(VisioValue(sh, "v:XForm1D/v:BeginY", nm, 0))));
                        pts.Add(new Point(VisioPixel(VisioValue(sh, "v:XForm1D/v:EndX", nm, 0)), pageH - VisioPixel(VisioValue(sh, "v:XForm1D/v:EndY", nm, 0))));
                    }
                    ht["Stepstyle"] = ((int)ShapeStyle.Line).ToString();
                    ht["EndPoints"] = ToBase64(pts);
                }
                tables.Add(sh.Attributes["ID"].Value, ht);
            }

            List<Joint> joints = new List<Joint>();
            foreach (XmlNode c in page.SelectNodes("v:Connects/v:Connect", nm))
            {
                Hashtable line, shape;
                string cell = c.Attributes["FromCell"].Value;
                // A Connect is skipped if either sheet is unknown, if it does not come from a
                // line, if it goes to a line, or if it is not glued by BeginX or EndX.
                if (!tables.TryGetValue(c.Attributes["FromSheet"].Value, out line) || !tables.TryGetValue(c.Attributes["ToSheet"].Value, out shape)
                    || !line.ContainsKey("EndPoints") || shape.ContainsKey("EndPoints") || (cell != "BeginX" && cell != "EndX"))
                {
                    continue;
                }
                // 线的起点接图形的输出端，终点接图形的输入端；未粘到连接点时取默认的下/上连接点
                int port = cell == "BeginX" ? 0 : 1;
                XmlAttribute toPart = c.Attributes["ToPart"];
                // A non-numeric ToPart makes int.Parse throw, and this still happens before Clear.
                // Example: ToPart 102 gives point 2; a missing ToPart on the end side gives point
                // 0.
                int point = toPart == null ? -1 : int.Parse(toPart.Value) - 100;
                if (point < 0 || point > 3)
                {
                    point = 1 - port;
                }
                // The shape side of the joint takes the opposite port (1 − port), while the line
                // side uses port twice.
                joints.Add(new Joint(new Guid((string)line["NodeID"]), port, port, new Guid((string)shape["NodeID"]), 1 - port, point));
                // A begin glue counts as an input of the line and an output of the step, and an
                // end glue the other way round.
                VisioCount(line, port == 0 ? "InCount" : "OutCount");
                VisioCount(shape, port == 0 ? "OutCount" : "InCount");
            }

            // 2.清空后载入
            Clear();
            VisioProgress(1);
            int n = 0;
            foreach (Hashtable ht in tables.Values)
            {
                // The loops that follow read m_GraphElement, so they rely on the handler to have
                // added each shape there.
                if (LoadShape != null)
                {
                    LoadShape(this, ht);
                }
                // Integer arithmetic takes progress from 1 to 90 over the sheets. Example: with 3
                // sheets, the first one reports 1 + 89/3 = 30. An empty file never enters the
                // loop, so there is no division by zero.
                VisioProgress(1 + 89 * ++n / tables.Count);
            }
            foreach (BaseShape bs in m_GraphElement.Values)
            {
                if (bs is Shape)
                {
                    // Only steps become nodes; lines are represented by the relations built below.
                    LoadNode(VisioNodeKind(bs.DrawStyle), VisioNodeTable(bs));
                }
            }
            foreach (Joint j in joints)
            {
                Relation r;
                // Joints of the same line are gathered into one Relation.
                if (!m_GraphRelation.TryGetValue(j.LineID, out r))
                {
                    r = new Relation();
                    m_GraphRelation.Add(j.LineID, r);
                }
                r.Add(j);
            }
            VisioProgress(95);
            // Listeners are told the flow is open before transitions are generated from the lines.
            if (WorkFlowOpened != null)
            {
                WorkFlowOpened(this, new WorkFlowSavingEventArgs());
            }
            // 3.按连线生成转移：开始步骤在前
            List<Guid> steps = new List<Guid>();
            foreach (Node node in m_GraphNode.Values)
            {
                if (node is RealNode)
                {
                    // FreeSend steps are inserted at index 0, so they are processed first. If
                    // there are several, they end up in reverse order among themselves.
                    steps.Insert(node.StepType == NodeType.FreeSend ? 0 : steps.Count, node.NodeID);
                }
            }
            if (CreateNextFromVisio != null)
            {
                foreach (Guid id in steps)
                {
                    CreateNextFromVisio(id);
                }
            }
            VisioProgress(100);
        }

        /// <summary>
        /// 与 WorkFlowManager.CreateShape(int, ...) 相同的模板类型到图形样式的对应
        /// </summary>
        private static ShapeStyle VisioStepStyle(int drawStyle)
        {
            // Any type not listed, including the Task default used for sheets without a type, is
            // drawn as a State shape.
            switch ((NodeType)drawStyle)
            {
                case NodeType.FreeSend:
                    return ShapeStyle.Start;
                case NodeType.SourceMailed:
                    return ShapeStyle.Split;
                case NodeType.TargetMailed:
                    return ShapeStyle.Join;
                case NodeType.Completed:
                    return ShapeStyle.End;
                default:
                    return ShapeStyle.State;
            }
        }

        /// <summary>
        /// 与 WorkFlowManager.CreateNode 相同的节点种类
        /// </summary>
        private static string VisioNodeKind(int drawStyle)
        {
            // Unlisted types, including FreeSend and Completed, become RealNode.
            switch ((NodeType)drawStyle)
            {
                case NodeType.SourceMailed:
                case NodeType.TargetMailed:
                    return "VirtualNode";
                case NodeType.SubFlowSplit:
                case NodeType.SubFlowJoin:
                    return "SubFlowNode";
                default:
                    return "RealNode";
            }
        }

        /// <summary>
        /// 由图形得到步骤的属性表（同文件中的步骤记录）：名称、类型与图形的外观
        /// </summary>
        private static Hashtable VisioNodeTable(BaseShape bs)
        {
            Hashtable ht = new Hashtable();
            ht["NodeID"] = bs.NodeID.ToString();
            ht["Name"] = bs.Name;
            ht["StepType"] = bs.DrawStyle.ToString();
            // Appearance properties are turned into strings with their type converters; a property
            // whose value is null is left out.
            foreach (string p in new string[] { "Text", "TextFont", "TextColor", "PenColor", "PenStyle", "PenWidth", "DisplayLocation" })
            {
                PropertyInfo pi = typeof(BaseShape).GetProperty(p);
                object v = pi.GetValue(bs, null);
                if (v != null)
                {
                    ht[p] = TypeDescriptor.GetConverter(pi.PropertyType).ConvertToString(v);
                }
            }
            // The cast to Shape holds because the only caller passes elements that passed the
            // Shape test.
            ht["GraphColor"] = ToBase64(((Shape)bs).GraphColor);
            return ht;
        }

        private void VisioProgress(int cur)
        {
            if (onCurPosChange != null)
            {
                onCurPosChange(cur);
            }
        }

        private static void VisioCount(Hashtable ht, string key)
        {
            // Counts are kept as strings, like the rest of the table, so each one is parsed,
            // increased and written back.
            ht[key] = (int.Parse((string)ht[key]) + 1).ToString();
        }

        private static int VisioPixel(double inch)
        {
            // Math.Round rounds halves to even by default. Example: 2.6 in is 249.6, which becomes
            // 250 px.
            return (int)Math.Round(inch * VisioDpi);
        }

        private static double VisioValue(XmlNode node, string xpath, XmlNamespaceManager nm, double def)
        {
            XmlNode cell = node.SelectSingleNode(xpath, nm);
            // Parsing with the invariant culture matches the "R" output of VisioCell; unreadable
            // text throws FormatException.
            return cell == null ? def : double.Parse(cell.InnerText, CultureInfo.InvariantCulture);
        }

        private static XmlElement VisioAppend(XmlNode parent, string name)
        {
            // An XmlDocument has no OwnerDocument, so a document parent is used directly.
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            return (XmlElement)parent.AppendChild(doc.CreateElement(name, VisioNs));
        }

        private static XmlElement VisioCell(XmlNode parent, string name, double value, string formula)
        {
            XmlElement cell = VisioAppend(parent, name);
            // The "R" format writes a double that parses back to the same value, which keeps the
            // pixel round trip exact.
            cell.InnerText = value.ToString("R", CultureInfo.InvariantCulture);
            if (formula != null)
            {
                cell.SetAttribute("F", formula);
            }
            return cell;
        }

        /// <summary>
        /// 步骤类型（连线为 DrawStyle）写入用户自定义单元格
        /// </summary>
        private static void VisioUser(XmlElement sh, int drawStyle)
        {
            XmlElement user = VisioAppend(sh, "User");
            user.SetAttribute("NameU", VisioStepCell);
            // The user row always has ID 1, since each sheet gets only this one user cell.
            user.SetAttribute("ID", "1");
            VisioCell(user, "Value", drawStyle, null);
        }

        private static void VisioGeomRow(XmlElement geom, string kind, int ix, double x, double y)
        {
            // The row kind is passed in, so the same helper writes both MoveTo and LineTo rows.
            XmlElement row = VisioAppend(geom, kind);
            row.SetAttribute("IX", ix.ToString());
            VisioCell(row, "X", x, null);
            VisioCell(row, "Y", y, null);
        }

        #endregion
    }
}
