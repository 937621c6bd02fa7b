/*
 * Holds the canvas settings that a property grid edits, and raises PropertyValueChanged with a
 * property name and value when orientation, size, back color, line crossing or the component
 * setting changes, so that a listener can update the drawing. The canvas also converts coordinates
 * between real units, scaled pixels and ruler units. It uses m_Scale and the two RulerControl
 * instances for this, and keeps the ruler size in step with the pixel size. The UI editors get
 * their data through events: ComponentSettingEditor asks the canvas for the current setting
 * through BeforeComponetSettingEdit, and FreeSendUiTypeEditor gets the main-flow node through
 * FreeSendSet.GetNodeParent before it calls ProcessDefinition.GenerateFreeSet.
 */
using System.Windows.Forms;
using System.Drawing;
using System;
using System.Drawing.Design;
using System.ComponentModel;
using Canvas;
using WorkFlowDefinition;


namespace Layer
{
    /// <summary>
    /// 画布属性类
    /// </summary>
    [ToolboxBitmap(typeof(DrawCanvas), "Canvas.png"), DefaultProperty("Orientation")]
    [TypeConverter(typeof(PropertySorter))]//排序
    public class DrawCanvas
    {
        #region Fileds and Constructor
        string m_Name;
        Color m_BackColor;
        Point m_Location;
        Size m_Size;
        Orientation m_Orientation;
        /// <summary>
        /// Zoom factor that every conversion method multiplies or divides by; 1 skips the
        /// arithmetic, and zero would make the divisions yield infinity, which Convert.ToInt32
        /// rejects.
        /// </summary>
        float m_Scale;

        RulerControl m_RulerH;
        RulerControl m_RulerV;
        /// <summary>
        /// Cached ruler-unit form of m_Size; both the Size and RulerSize setters recompute one from
        /// the other so they stay in step.
        /// </summary>
        Size m_RulerSize;

        bool m_IsLineCross;
        CtrolProperty m_PropSetting;      //控制属性设置
        /// <summary>
        /// One-shot flag: when true, the next PropSetting assignment is stored silently and the
        /// flag clears itself.
        /// </summary>
        bool m_ManualReset = false;
        /// <summary>
        /// Free-flow settings object; created in the constructor so FreeSet is never null unless a
        /// caller assigns null.
        /// </summary>
        FreeSendSet fss;

        /// <summary>
        /// 属性修改事件
        /// </summary>
        public event PropertyValueChangedEventHandler PropertyValueChanged;
        /// <summary>
        /// Passes the property name and new value to every subscriber; does nothing when no one has
        /// subscribed.
        /// </summary>
        protected void OnPropertyValueChanged(string pName, Object pValue)
        {
            if (PropertyValueChanged != null)
                PropertyValueChanged(this, pName, pValue);
        }
        /// <summary>
        /// 通过组件属性编辑器得到设置组件信息
        /// </summary>
        public event ComponetSettingEditEventHandler BeforeComponetSettingEdit;
        /// <summary>
        /// Subscribers are expected to fill e.ComponetSetting; GetComponentSetting reads it back
        /// after this returns.
        /// </summary>
        protected void OnBeforeComponetSettingEdit(ComponetSettingEditEventArgs e)
        {
            if (BeforeComponetSettingEdit != null)
                BeforeComponetSettingEdit(this, e);
        }
        /// <summary>
        /// Both rulers are needed at once, because the constructor already converts the size
        /// through them.
        /// </summary>
        public DrawCanvas(RulerControl rulerH, RulerControl rulerV)
        {
            m_Name = "drawCanvas1";
            m_BackColor = Color.White;
            m_Orientation = Orientation.Vertical;
            m_Scale = 1.0f;
            m_Location = new Point(20, 20);
            m_Size = new Size(624, 1040);

            m_RulerH = rulerH;
            m_RulerV = rulerV;
            // Must come after m_Scale and the rulers are assigned, since SizeToRuler goes through
            // PointToRuler, which reads all three.
            m_RulerSize = this.SizeToRuler(m_Size);
            m_IsLineCross = true;
            m_PropSetting = null;
            fss = new FreeSendSet();
        }
        #endregion Fileds and Constructor

        #region Public Properties

        [DisplayName("名称")]
        [Category("画布")]
        [Description("画布的名称。"), PropertyOrder(10)]
        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        [DisplayName("画布方向")]
        [Category("画布")]
        [Description("获取或设置画布的方向。"), PropertyOrder(11)]
        [TypeConverter(typeof(OrientationConverter))]
        public Orientation Orientation
        {
            get
            {
                return m_Orientation;
            }
            set
            {
                // The event fires only on a real change, so setting the same orientation again is
                // silent.
                if (m_Orientation != value)
                {
                    m_Orientation = value;
                    OnPropertyValueChanged("Orientation", this.m_Orientation);
                }
            }
        }

        [Browsable(false)]
        public Point Location
        {
            get
            {
                return m_Location;
            }
        }

        [DisplayName("画布位置")]
        [Category("画布")]
        [Description("获取画布的位置。"), PropertyOrder(12)]
        public Point RulerLocation
        {
            get
            {
                // Always reports the origin, independent of m_Location, so the grid shows the
                // canvas position in ruler terms as (0,0).
                return new Point(0, 0);
            }
        }

        [Browsable(false)]
        public Size Size
        {
            get
            {
                return m_Size;
            }
            set
            {
                m_Size = value;
                // The pixel size is authoritative here; the ruler size is derived from it before
                // listeners are told.
                m_RulerSize = this.SizeToRuler(m_Size);
                OnPropertyValueChanged("Size", this.m_Size);
            }
        }

        [DisplayName("画布尺寸")]
        [Category("画布")]
        [Description("获取画布的大小。"), PropertyOrder(13)]
        public Size RulerSize
        {
            get
            {
                return m_RulerSize;
            }
            set
            {
                m_RulerSize = value;
                // Converts back from ruler units to real pixels, and then reports under the name
                // "Size" with the pixel value, so listeners handle both setters the same way.
                m_Size = this.SizeFromRuler(m_RulerSize);
                OnPropertyValueChanged("Size", this.m_Size);
            }
        }

        [DisplayName("画布颜色")]
        [Category("画布")]
        [Description("获取或设置画布的背景颜色。"), PropertyOrder(14)]
        public Color BackColor
        {
            get
            {
                return m_BackColor;
            }
            set
            {
                // Unlike Orientation, this setter and IsLineCross raise the event on every
                // assignment, even when the value is unchanged.
                m_BackColor = value;
                OnPropertyValueChanged("BackColor", this.m_BackColor);
            }
        }

        [DisplayName("是否跨线")]
        [Category("画布")]
        [Description("获取或设置连接线是否跨线。"), PropertyOrder(15)]
        public bool IsLineCross
        {
            get { return this.m_IsLineCross; }
            set
            {
                this.m_IsLineCross = value;
                OnPropertyValueChanged("IsLineCross", this.m_IsLineCross);
            }
        }

        /// <summary>
        /// 画布参数设置
        /// </summary>
        [DisplayName("控件属性")]
        [Category("画布")]
        [Description("设置控件控制属性。"), PropertyOrder(16)]
        [Editor(typeof(ComponentSettingEditor), typeof(UITypeEditor))]
        public CtrolProperty PropSetting
        {
            get
            {
                return this.m_PropSetting;
            }
            set
            {
                this.m_PropSetting = value;
                // When ManualReset is set, the value is stored without notifying listeners, and
                // the flag is cleared so that later edits from the grid notify again.
                if (m_ManualReset == true)
                {
                    m_ManualReset = false;
                    return;
                }
                //通过设置，修改控件.
                OnPropertyValueChanged("PropSetting", value);
            }
        }

        /// <summary>
        /// 通过自由流程设置,线下修改数据
        /// </summary>
        [Category("画布")]
        [Description("设置当前业务自由流程属性"), PropertyOrder(17)]
        [Editor(typeof(FreeSendUiTypeEditor), typeof(UITypeEditor))]
        [DisplayName("自由流程设置")]
        public FreeSendSet FreeSet
        {
            get
            {
                return fss;
            }
            set
            {
                // Replacing the settings object raises no PropertyValueChanged event.
                fss = value;
            }

        }

        /// <summary>
        /// 获取或设置一个值手动调用时，会去检查修改否,手动时Ture
        /// </summary>
        [Browsable(false)]
        public bool ManualReset
        {
            get { return m_ManualReset; }
            // Code that assigns PropSetting programmatically sets this first to keep the
            // assignment from being echoed back as a grid edit.
            set { m_ManualReset = value; }
        }

        [Browsable(false)]
        public float Scale
        {
            get { return this.m_Scale; }
            // Changing the scale neither recomputes m_RulerSize nor raises an event.
            set { this.m_Scale = value; }
        }

        [Browsable(false)]
        public int X
        {
            get { return this.m_Location.X; }
        }

        [Browsable(false)]
        public int Y
        {
            get { return this.m_Location.Y; }
        }

        [Browsable(false)]
        public int Width
        {
            get { return this.m_Size.Width; }
        }

        [Browsable(false)]
        public int Height
        {
            get { return this.m_Size.Height; }
        }

        [Browsable(false)]
        public int Top
        {
            get
            {
                return this.X;
            }
        }

        [Browsable(false)]
        public int Left
        {
            get
            {
                return this.Y;
            }
        }
        #endregion Public Properties

        /// <summary>
        /// 通过组件编辑器得到修改参数
        /// </summary>
        /// <returns></returns>
        public CtrolProperty GetComponentSetting()
        {
            // The args start with ComponetSetting unset, so with no subscriber, or a subscriber
            // that leaves it alone, this returns null.
            ComponetSettingEditEventArgs e = new ComponetSettingEditEventArgs();
            this.OnBeforeComponetSettingEdit(e);

            return e.ComponetSetting;
        }

        public PointF PointToReal(PointF pf)
        {
            // Divides screen coordinates by the zoom; with scale 2, (100, 50) becomes (50, 25).
            if (this.m_Scale == 1)
            {
                return pf;
            }
            else
            {
                return new PointF(pf.X / this.m_Scale, pf.Y / this.m_Scale);
            }
        }

        public Point PointToReal(Point pt)
        {
            if (this.m_Scale == 1)
            {
                return pt;
            }
            else
            {
                // pt.X is promoted to float, so this is real division, and Convert.ToInt32 rounds
                // to nearest, with halves going to the even neighbor.
                int x = Convert.ToInt32(pt.X / this.m_Scale);
                int y = Convert.ToInt32(pt.Y / this.m_Scale);
                return new Point(x, y);
            }
        }

        public Point PointToScale(Point pt)
        {
            if (this.m_Scale == 1)
            {
                return pt;
            }
            else
            {
                // Adding 0.5 before Convert.ToInt32, which already rounds, pushes results upward;
                // with scale 1.5, x = 3 gives 4.5 + 0.5 = 5.
                int x = Convert.ToInt32(pt.X * this.m_Scale + 0.5);
                int y = Convert.ToInt32(pt.Y * this.m_Scale + 0.5);
                return new Point(x, y);
            }
        }

        public Rectangle RectangleToScale(Rectangle rect)
        {
            if (this.m_Scale == 1)
            {
                return rect;
            }
            else
            {
                Point pt = this.PointToScale(rect.Location);
                // Only the location gets the +0.5 adjustment; width and height are rounded
                // plainly, so with scale 1.5 a width of 3 becomes 4.5, which rounds to 4.
                int width = Convert.ToInt32(rect.Width * this.m_Scale);
                int height = Convert.ToInt32(rect.Height * this.m_Scale);
                return new Rectangle(pt, new Size(width, height));
            }
        }

        public Rectangle RectangleToReal(Rectangle rect)
        {
            if (this.m_Scale == 1)
            {
                return rect;
            }
            else
            {
                Point pt = this.PointToReal(rect.Location);
                int width = Convert.ToInt32(rect.Width / this.m_Scale);
                int height = Convert.ToInt32(rect.Height / this.m_Scale);
                return new Rectangle(pt, new Size(width, height));
            }
        }

        public Point PointToRuler(Point pt)
        {
            // Scales to screen pixels, reads the ruler value at the next pixel, adds 0.4/scale,
            // and multiplies by 100, so ruler sizes are whole numbers holding the ruler value
            // times 100.
            Point ptp = this.PointToScale(pt);
            double x = (this.m_RulerH.PixelToScaleValue(ptp.X + 1) +
                0.4 / this.m_Scale) * 100;
            double y = (this.m_RulerV.PixelToScaleValue(ptp.Y + 1) +
                0.4 / this.m_Scale) * 100;
            // Adding 0.5 before Convert.ToInt32 rounds the hundredths upward in the same way as
            // PointToScale.
            return new Point(Convert.ToInt32(x + 0.5), Convert.ToInt32(y + 0.5));
        }

        public Point PointFromRuler(Point pt)
        {
            // Inverse of PointToRuler: divides out the factor of 100, offsets by each ruler's
            // StartValue, and asks the ruler for the matching pixel.
            double x = Convert.ToDouble(pt.X) / 100 + this.m_RulerH.StartValue;
            double y = Convert.ToDouble(pt.Y) / 100 + this.m_RulerV.StartValue;
            int xx = this.m_RulerH.ScaleValueToPixel(x);
            int yy = this.m_RulerV.ScaleValueToPixel(y);
            return new Point(xx, yy);
        }

        private Size SizeToRuler(Size sz)
        {
            // Treats the width and height as a point, so a size converts exactly as a coordinate
            // measured from the origin would.
            Point pt = this.PointToRuler(new Point(sz.Width, sz.Height));
            return new Size(pt.X, pt.Y);
        }

        private Size SizeFromRuler(Size sz)
        {
            // The pixel result is in scaled screen space, so PointToReal removes the zoom to give
            // the stored real-size value.
            Point pt = this.PointToReal(this.PointFromRuler(new Point(sz.Width, sz.Height)));
            return new Size(pt.X, pt.Y);
        }

        public override int GetHashCode()
        {
            // Combines back color, scale, orientation and size with XOR; name, location, line
            // crossing and the settings objects do not affect the hash.
            return this.m_BackColor.ToArgb() ^ this.m_Scale.GetHashCode() ^
                (int)this.m_Orientation ^ this.m_Size.GetHashCode();
        }

        public override string ToString()
        {
            // Returns the fixed name set in the constructor, since Name has no setter.
            return this.m_Name;
        }

        //在进行组件属性设置时触发的参数信息
        public class ComponetSettingEditEventArgs : EventArgs
        {
            /// <summary>
            /// Left null until a BeforeComponetSettingEdit subscriber assigns it.
            /// </summary>
            public CtrolProperty ComponetSetting;
        }
        public delegate void ComponetSettingEditEventHandler(object sender, ComponetSettingEditEventArgs e);
        //设置属性信息后触发
        public delegate void PropertyValueChangedEventHandler(object sender, string pName, object pValue);
    }

    /// <summary>
    /// 转换器显示出中文
    /// </summary>
    class OrientationConverter : LocalizationEnumConverter
    {
        /// <summary>
        /// Passes the Layer project's resource manager to the base converter, along with the enum
        /// type the grid supplies.
        /// </summary>
        public OrientationConverter(Type type)
            : base(type, global::Layer.Properties.Resources.ResourceManager)
        {
        }
        /// <summary>
        /// Returning true here and from GetStandardValuesExclusive makes the grid show a drop-down
        /// limited to the enum values.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The list holds every member of Orientation, in enum order.
            return new StandardValuesCollection(Enum.GetValues(typeof(Orientation)));
        }
    }

    /// <summary>
    /// 控件属性编辑
    /// </summary>
    public class ComponentSettingEditor : UITypeEditor
    {
        /// <summary>
        /// Modal makes the grid show an ellipsis button that opens a dialog, not a drop-down.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The editor only works on a DrawCanvas; for any other instance, the value comes back
            // unchanged.
            DrawCanvas dc = context.Instance as DrawCanvas;
            if (dc == null)
                return value;

            FormComponentSetting fs = new FormComponentSetting();
            // The form is preloaded from the BeforeComponetSettingEdit subscribers, not from the
            // incoming value.
            fs.PropertySetting = dc.GetComponentSetting();
            

            System.Windows.Forms.Design.IWindowsFormsEditorService edSvc =
                (System.Windows.Forms.Design.IWindowsFormsEditorService)
                provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
            // Only OK replaces the value; on cancel, the grid gets the original back.
            if (DialogResult.OK == edSvc.ShowDialog(fs))
            {
                value = fs.PropertySetting;
            }

            // The form is disposed after the dialog closes, whatever the result was.
            fs.Dispose();
            return value;
        }
    }
    //===================================================
    #region 设置自由流程数据属性Edit类

    /// <summary>
    /// 自由发送流程属性
    /// </summary>
    [TypeConverter(typeof(FreeSendConvert))]
    public class FreeSendSet
    {
        /// <summary>
        /// The handler receives the node by reference and assigns the main-flow node to it.
        /// </summary>
        public delegate void GetNodeParentHandle(ref WorkFlowDefinition.Node nn);
        public event GetNodeParentHandle GetNodeParent;
        bool m_HasFreeSet;
        /// <summary>
        /// Nodes produced by the free-flow editor; HasFreeSet is recomputed from this array
        /// whenever FreeNode is assigned.
        /// </summary>
        Node[] m_FreeNodes; //自由流程节点数据集合

        public bool HasFreeSet { get { return m_HasFreeSet; } set { m_HasFreeSet = value; } }

        /// <summary>
        /// This text is what the property grid shows in the value column for FreeSet.
        /// </summary>
        public override string ToString()
        {
            if (m_HasFreeSet)
                return "．．．";
            else
                return "未设置";
        }

        /// <summary>
        /// Assigning any non-empty array turns HasFreeSet on, and an empty array turns it off.
        /// </summary>
        public Node[] FreeNode { get { return m_FreeNodes; } set { m_HasFreeSet = value.Length > 0; m_FreeNodes = value; } }

        /// <summary>
        /// Computed on each read through GetNodeParent; null when there is no subscriber or the
        /// subscriber leaves the node null.
        /// </summary>
        public Node ParentNode
        {
            get
            {
                Node n = null;
                //得到主流程节点
                if (GetNodeParent != null)
                {
                    GetNodeParent(ref n);
                }

                return n;
            }
        }
    }

    /// <summary>
    /// 编辑器外观显示
    /// </summary>
    public class FreeSendUiTypeEditor : UITypeEditor
    {

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {

            return UITypeEditorEditStyle.Modal;
        }
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Editing only applies when the grid passes a FreeSendSet; anything else is returned
            // as is.
            if (value is FreeSendSet && value != null)
            {
                Node nd = (value as FreeSendSet).ParentNode;
                // A missing main-flow node stops the edit with a message box, and the settings
                // stay unchanged.
                if (nd == null)
                {
                    //通知主节点
                    MessageBox.Show("主流程必须包含开始、结束节点", "系统提示", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return value;
                }
                (value as FreeSendSet).FreeNode = ProcessDefinition.GenerateFreeSet(provider, (value as FreeSendSet).FreeNode, nd);
            }

            // The same FreeSendSet object is returned, with FreeNode, and so HasFreeSet, updated
            // in place from GenerateFreeSet's result.
            return value;
        }
    }

    /// <summary>
    /// 属性编辑器转换器
    /// </summary>
    public class FreeSendConvert : TypeConverter
    {
        /// <summary>
        /// Only bool input is accepted, so typing a value in the grid can only toggle whether free
        /// flow is set.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(Boolean))
                return true;

            return false;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Builds a fresh object that carries only the flag, with no nodes and no GetNodeParent
            // subscriber.
            FreeSendSet fss = new FreeSendSet();
            fss.HasFreeSet = Convert.ToBoolean(value);
            return fss;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Declares that conversion to bool is supported; no ConvertTo override is present
            // here.
            if (destinationType == typeof(Boolean))
                return true;

            return false;
        }
    }
    #endregion
}
