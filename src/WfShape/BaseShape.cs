/*
 * Base for workflow shapes. Shapes record their outline as a list of Graph primitives (lines,
 * arcs, Béziers, circles) through the Add methods, and DrawGraphPath rebuilds the GraphicsPath
 * from that list. Bounds, connection points and hit testing are all read from the path, so it must
 * be rebuilt after the list changes. The pen and text setters raise PropertyValueChanged, and
 * drawing, offset and cursor hooks are virtual with empty bodies. The copy constructor shares the
 * path and list, while Clone copies each Graph into a new list and rebuilds its own path.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace WfShape
{
    #region 图形基类

    /// <summary>
    /// 图形基类
    /// </summary>
    [Serializable]
    public class BaseShape
    {
        /// <summary>
        /// Subscribers only receive the shape; they are not told which property changed.
        /// </summary>
        public delegate void PropertyValueChangedEventHandler(object sender);    //定义属性更改事件代理

        /// <summary>
        /// Built from shapeList by DrawGraphPath; every bounds-based property reads it, not the
        /// list.
        /// </summary>
        protected GraphicsPath gp;  //定义存放图形轨迹数据类型   
        /// <summary>
        /// Source primitives for gp; adding to this list has no visible effect until DrawGraphPath
        /// runs.
        /// </summary>
        protected List<Graph> shapeList;        //人物节点轨迹集合

        protected string m_Text;         //定义文本
        protected Color tColor;    //定义文本颜色
        protected Font tFont;     //定义文本字体

        protected Color pColor;   //定义线颜色
        protected DashStyle pStyle;   //定义线格式
        protected float pWidth;            //定义线宽度

        /// <summary>
        /// In-degree and out-degree counters; nothing in this class changes them, apart from the
        /// constructors and Clone.
        /// </summary>
        protected int m_InCount;            //入度 
        protected int m_OutCount;           //出度

        protected string m_Name; //节点名称
        protected ShapeStyle m_ShapeStyle;   //定义格式

        /// <summary>
        /// Identity of the shape; both the copy constructor and Clone keep it, so copies share the
        /// original's ID.
        /// </summary>
        protected Guid m_NodeID;               //节点唯一ID      
        /// <summary>
        /// Copied by the copy constructor and by Clone.
        /// </summary>
        protected int m_DrawStyle;        //实线or虚线
        
        /// <summary>
        /// 属性更改事件方法
        /// </summary>
        public event PropertyValueChangedEventHandler PropertyValueChanged;    //定义属性更改事件
        /// <summary>
        /// No-op without subscribers.
        /// </summary>
        protected void OnPropertyValueChanged()
        {
            if (PropertyValueChanged != null)
                PropertyValueChanged(this);
        }

        /// <summary>
        /// 默认构造方法
        /// </summary>
        public BaseShape()
        {
            // Each default-constructed shape gets its own path, list and font, and a fresh NodeID.
            gp = new GraphicsPath();     //定义存放图形轨迹数据类型  
            shapeList = new List<Graph>();  //人物节点轨迹集合

            tColor = Color.Black;    //定义文本颜色
            tFont = new Font("Arial", 16);     //定义文本字体          

            pColor = Color.Black;    //定义线颜色
            pStyle = DashStyle.Solid;   //定义线格式
            pWidth = 2.0f;             //定义线宽度

            m_InCount = 0;             //入度 
            m_OutCount = 0;            //出度

            m_Name = string.Empty;     //保存图片名称
            m_ShapeStyle = ShapeStyle.None;   //定义格式

            m_NodeID = Guid.NewGuid();     //新建节点ID
        }

        /// <summary>
        /// 创建指定路径绘图属性
        /// </summary>
        /// <param name="graphP"></param>
        public BaseShape(GraphicsPath graphP)
            : this()
        {
            // Replaces the path the default constructor made; a later DrawGraphPath resets this
            // caller-supplied object in place.
            gp = graphP;    //定义存放图形轨迹数据类型   
        }

        /// <summary>
        /// 复制构造函数
        /// </summary>
        /// <param name="bs"></param>
        public BaseShape(BaseShape bs)
        {
            // Path, primitive list and font are shared with bs, not copied, so Add calls or a path
            // rebuild on either shape affect both. Event subscribers are not carried over.
            this.gp = bs.gp;          //定义存放图形轨迹数据类型   
            this.shapeList = bs.shapeList;      //定义节点轨迹集合            
            
            this.m_Text = bs.m_Text;        //定义文本
            this.tColor = bs.tColor;        //定义文本颜色
            this.tFont = bs.tFont;       //定义文本字体

            this.pColor = bs.pColor;        //定义线颜色
            this.pStyle = bs.pStyle;       //定义线格式
            this.pWidth = bs.pWidth;          //定义线宽度

            this.m_InCount = bs.m_InCount;          //入度 
            this.m_OutCount = bs.m_OutCount;
            //图片名称
            this.m_Name = bs.m_Name;
            //格式保存
            this.m_ShapeStyle = bs.m_ShapeStyle;
            //节点ID保存
            this.m_NodeID = bs.m_NodeID;
            this.m_DrawStyle = bs.m_DrawStyle;//实线or虚线
        }
        
        #region 属性

        /// <summary>
        /// 节点ID
        /// </summary>
        [Browsable(false)]
        public Guid NodeID { get { return m_NodeID; } set { m_NodeID = value; } }

        [Browsable(false)]
        public int DrawStyle { get { return m_DrawStyle; } set { m_DrawStyle = value; } }

        [Category("通用"), Description("该图形的名称。"), DisplayName("名称"), ReadOnly(true)]
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        [Category("通用"), Description("该图形的格式。"), DisplayName("格式"), ReadOnly(true)]
        public ShapeStyle Stepstyle
        {
            get { return m_ShapeStyle; }
            set { m_ShapeStyle = value; }
        }

        [Category("线"), DisplayName("颜色"), Description("设置或获取线的颜色。")]
        public virtual Color PenColor
        {
            get { return pColor; }
            // Each pen and text setter notifies subscribers on every assignment, even when the
            // value is unchanged.
            set { pColor = value; OnPropertyValueChanged(); }
        }

        [Category("线"), DisplayName("线形"), Description("设置或获取线的格式。")]
        public virtual DashStyle PenStyle
        {
            get { return pStyle; }
            set { pStyle = value; OnPropertyValueChanged(); }
        }

        [Category("线"), DisplayName("线宽"), Description("设置或获取线的宽度。")]
        public virtual float PenWidth
        {
            get { return pWidth; }
            set { pWidth = value; OnPropertyValueChanged(); }
        }

        [Category("文本"), DisplayName("文本"), Description("用以描述附加的信息。")]
        public virtual string Text
        {
            get { return m_Text; }
            set { m_Text = value; OnPropertyValueChanged(); }
        }

        [Category("文本"), DisplayName("文本颜色"), Description("设置或获取文本颜色。")]
        public virtual Color TextColor
        {
            get { return tColor; }
            set { tColor = value; OnPropertyValueChanged(); }
        }

        [Category("文本"), DisplayName("文本字体"), Description("设置或获取文本字体。")]
        public virtual Font TextFont
        {
            get { return tFont; }
            set { tFont = value; OnPropertyValueChanged(); }
        }
        
        [Browsable(false)]
        public RectangleF ShapeRectBounds
        {
            get
            {
                // Grows the path bounds by 4 on every side; a 100×50 path at (10,10) gives (6,6)
                // with size 108×58.
                RectangleF rect = gp.GetBounds();
                rect.Inflate(4, 4);
                return rect;
            }
        }

        [Browsable(false)]
        public virtual List<PointF> EndPoints
        {
            get
            {
                // Eight connection points, clockwise from the top-left corner, taken from the
                // uninflated bounds; for bounds (0,0,100,40): (0,0), (50,0), (100,0), (100,20),
                // (100,40), (50,40), (0,40), (0,20).
                List<PointF> pl = new List<PointF>();
                RectangleF rectBounds = gp.GetBounds();
                PointF p = rectBounds.Location;                
                float width = rectBounds.Width;
                float height = rectBounds.Height;
                pl.Add(p);
                pl.Add(PointF.Add(p, new SizeF(width / 2, 0)));
                pl.Add(PointF.Add(p, new SizeF(width, 0)));
                pl.Add(PointF.Add(p, new SizeF(width, height / 2)));
                pl.Add(PointF.Add(p, new SizeF(width, height)));
                pl.Add(PointF.Add(p, new SizeF(width / 2, height)));
                pl.Add(PointF.Add(p, new SizeF(0, height)));
                pl.Add(PointF.Add(p, new SizeF(0, height / 2)));
                return pl;
            }
        }

        [Browsable(false)]
        public virtual List<PointF> ExtraPoints
        {
            get
            {
                // No extra points by default; derived shapes can override this to add more.
                return new List<PointF>();
            }
        }

        [Browsable(false)]
        public virtual int LeftD
        {
            // These position and size properties recompute the path bounds on every read, and
            // round them with Convert.ToInt32.
            get { return Convert.ToInt32(this.gp.GetBounds().Left); }
        }

        [Browsable(false)]
        public virtual int TopD
        {
            get { return Convert.ToInt32(this.gp.GetBounds().Top); }
        }

        [Browsable(false)]
        public virtual int Width
        {
            get { return Convert.ToInt32(this.gp.GetBounds().Width); }
        }

        [Browsable(false)]
        public virtual int Height
        {
            get { return Convert.ToInt32(this.gp.GetBounds().Height); }
        }

        [Browsable(false), DisplayName("入度"), Description("该图形的入度。")]
        [Category("通用")]
        public int InCount
        {
            get { return m_InCount; }
            // Plain storage; changing the degree raises no event.
            set { m_InCount = value; }
        }

        [Browsable(false), DisplayName("出度"), Description("该图形的出度。")]
        [Category("通用")]
        public int OutCount
        {
            get { return m_OutCount; }
            set { m_OutCount = value; }
        }

        [Browsable(false)]
        public GraphicsPath GPath
        {
            // Exposes the live path, not a copy, so changes made through it show up in the shape's
            // bounds.
            get { return gp; }
        }

        #endregion

        #region 方法

        public virtual void AddLine(PointF bp, PointF ep)    //添加直线
        {
            // The Add methods only extend shapeList; call DrawGraphPath afterwards to make the new
            // primitive part of gp.
            Graph shapeLine = new Graph(BaseShapeType.Line, bp, ep);
            this.shapeList.Add(shapeLine);
        }

        public virtual void AddArc(RectangleF rect, float Begin, float End)    //添加弧线
        {
            Graph shapeArc = new Graph(BaseShapeType.Arc, rect, Begin, End);
            this.shapeList.Add(shapeArc);
        }

        public virtual void AddBezier(PointF point1, PointF point2, PointF point3, PointF point4)
        {
            Graph shapeBezier = new Graph(BaseShapeType.Bezier, point1, point2, point3, point4);

            this.shapeList.Add(shapeBezier);
        }

        public virtual void AddCircle(RectangleF rect)       //添加圆 
        {
            Graph shapeCircle = new Graph(BaseShapeType.Circle, rect);
            this.shapeList.Add(shapeCircle);
        }

        /// <summary>
        /// Always produces a plain BaseShape unless a derived class overrides this; the font object
        /// is shared with the source.
        /// </summary>
        public virtual BaseShape Clone()
        {
            BaseShape bs = new BaseShape();
            bs.m_Text = this.m_Text;
            bs.tColor = this.tColor;
            bs.tFont = this.tFont;
            bs.pColor = this.pColor;
            bs.pStyle = this.pStyle;
            bs.pWidth = this.pWidth;
            bs.InCount = this.InCount;
            bs.OutCount = this.OutCount;
            bs.m_Name = this.m_Name;
            bs.m_ShapeStyle = this.m_ShapeStyle;
            bs.m_NodeID = this.m_NodeID;//存储ID
            bs.m_DrawStyle = this.m_DrawStyle;//实线or虚线
            List<Graph> DrawGraphList = new List<Graph>();
            for (int i = 0; i < this.shapeList.Count; i++)
            {
                // A new Graph is built from each entry, so the clone's list can change without
                // touching the source list.
                DrawGraphList.Add(new Graph(this.shapeList[i]));
            }
            bs.shapeList = DrawGraphList;
            // Rebuilds the clone's own path from the copied list, so its bounds match the source
            // shape.
            bs.DrawGraphPath();

            return bs;
        }

        /// <summary>
        /// Both DrawGraph overloads do nothing here; derived shapes supply the painting.
        /// </summary>
        public virtual void DrawGraph(System.Drawing.Graphics G)        //图形绘制
        {

        }
        public virtual void DrawGraph(System.Drawing.Graphics G, EmisDrawMode dMode)        //图形绘制
        {

        }

        public virtual CursorLocation GetPointLocation(PointF pt)   //鼠标位置操作模式
        {
            // Base shapes report no special cursor zone; derived shapes override this for resize
            // handles and similar zones.
            return CursorLocation.None;
        }

        public virtual bool IsVisible(PointF Pt)     //找到的节点判断
        {
            // Uses the inflated bounds, so a point up to 4 units outside the path's box still
            // counts as a hit.
            if (this.ShapeRectBounds.Contains(Pt))
                return true;
            return false;
        }

        /// <summary>
        /// Both Offset overloads ignore their arguments here; moving is left to derived shapes.
        /// </summary>
        public virtual void Offset(PointF spf, PointF dpf)
        {

        }

        public virtual void Offset(PointF spf, PointF dpf, OffsetMode om)
        {

        }

        protected GraphicsPath DrawGraphPath()
        {
            // Clears the existing figures so that repeated calls do not duplicate them; the path
            // object itself is kept and refilled.
            gp.Reset();

            for (int i = 0; i < this.shapeList.Count; i++)
            {
                switch (this.shapeList[i].ShapeType)
                {
                    case BaseShapeType.Line:
                        // GDI+ appends lines to the current figure, so consecutive primitives join
                        // into one connected outline in list order.
                        gp.AddLine(this.shapeList[i].P1, this.shapeList[i].P2);
                        break;
                    case BaseShapeType.Arc:
                        gp.AddArc(this.shapeList[i].Rang, this.shapeList[i].BeginAngle,
                            this.shapeList[i].EndAngle);
                        break;
                    case BaseShapeType.Bezier:
                        gp.AddBezier(this.shapeList[i].P1, this.shapeList[i].P2,
                            this.shapeList[i].P3, this.shapeList[i].P4);
                        break;
                    case BaseShapeType.Circle:
                        // AddEllipse adds a closed figure of its own, fitted to the Rang
                        // rectangle.
                        gp.AddEllipse(this.shapeList[i].Rang);
                        break;
                    // Primitive types that are not listed here add nothing to the path.
                    default:
                        break;
                }
            }
            return gp;
        }

        protected Pen GetDrawPen(EmisDrawMode edm)
        {
            // Each call returns a new Pen that the caller must dispose; any mode not listed below
            // keeps this default black pen of width 1.
            Pen p = new Pen(Color.Black);
            switch (edm)
            {
                case EmisDrawMode.Normal:
                    p.Color = this.pColor;
                    p.DashStyle = this.pStyle;
                    p.Width = this.pWidth;
                    break;
                case EmisDrawMode.Select:
                    p.Color = this.pColor;
                    p.DashStyle = this.pStyle;
                    p.Width = this.pWidth;
                    break;
                // While dragging, the shape is drawn dashed in its own color and width, whatever
                // its stored dash style.
                case EmisDrawMode.Drag:
                    p.Color = this.pColor;
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    p.Width = this.pWidth;
                    break;
                // Delete mode paints a solid white stroke at the shape's width.
                case EmisDrawMode.Delete:
                    p.Color = Color.White;
                    p.DashStyle = DashStyle.Solid;
                    p.Width = this.pWidth;
                    break;
                case EmisDrawMode.Fixed:
                    p.Color = this.pColor;
                    p.DashStyle = this.pStyle;
                    p.Width = this.pWidth;
                    break;
            }

            return p;
        }

        protected Point ToPoint(PointF pf)
        {
            // The casts truncate toward zero: (3.9, -1.7) becomes (3, -1).
            return new Point((int)pf.X, (int)pf.Y);
        }

        #endregion        
    }
    #endregion
}
