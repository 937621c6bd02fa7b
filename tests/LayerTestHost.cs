/*
 * Builds a shown form holding one Layer control and drives it as a user would, by invoking the
 * control's own private mouse, key and menu handlers through reflection instead of sending real
 * input. Down, Move and Up feed panel3's handlers. Click and Drag compose them and set the
 * modifier keys first, then restore them in finally so a failing handler leaves no key held for
 * the next test. Draw sets DrawStyle, clicks, and reads the new element back from the pd field;
 * Connect builds on Draw and Drag. Answer arms a timer that closes the next modal form with a
 * chosen result.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// 测试夹具：显示的窗体上放一个 Layer 控件（新流程），按用户操作调用控件自己的处理程序
    /// </summary>
    sealed class LayerTestHost : IDisposable
    {
        /// <summary>
        /// Used for every reflective lookup so public, private, instance and static members are all
        /// found by name alone.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public readonly Form Form;
        public readonly global::Layer.Layer Layer;

        public LayerTestHost()
        {
            Form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Size = new Size(1000, 700) };
            Layer = new global::Layer.Layer { Dock = DockStyle.Fill };
            Form.Controls.Add(Layer);
            // Showing the form creates the window handles, which Key later needs through
            // Layer.Handle.
            Form.Show();
            // Starts a fresh flow; the tests expect it to hold exactly a start step and an end
            // step.
            Layer.ClearWorkFlow();
            // Lets pending layout and paint messages run before the first simulated input.
            Application.DoEvents();
        }

        /// <summary>
        /// 流程定义（控件的 pd 字段）
        /// </summary>
        public WorkFlowDefinition.ProcessDefinition Pd
        {
            // Read by reflection on each access, so callers see whatever definition the control
            // currently holds.
            get { return (WorkFlowDefinition.ProcessDefinition)Get("pd"); }
        }

        /// <summary>
        /// 图元
        /// </summary>
        public WorkFlowDefinition.BaseShape El(Guid id)
        {
            // Looked up again on every call, so tests see the element object stored now rather
            // than one captured before an edit replaced it.
            return Pd.GraphElement[id];
        }

        /// <summary>
        /// 某类步骤的图元
        /// </summary>
        public WorkFlowDefinition.BaseShape Of(WorkFlowDefinition.NodeType t)
        {
            // Returns the element of the first matching node in GraphNode's enumeration order, or
            // null when no node has that type.
            foreach (WorkFlowDefinition.Node n in Pd.GraphNode.Values)
            {
                if (n.StepType == t)
                {
                    return El(n.NodeID);
                }
            }
            return null;
        }

        /// <summary>
        /// 工具箱选模板（DrawStyle）后单击画布，返回新图元
        /// </summary>
        public WorkFlowDefinition.BaseShape Draw(int style, Point p)
        {
            // The click places the chosen template, and the new item becomes the selection. That
            // item may be a Node or a bare shape such as a line, so both cases are mapped back to
            // an element id.
            Layer.DrawStyle = style;
            Click(p);
            object sel = Layer.SelectedObject;
            return El(sel is WorkFlowDefinition.Node ? ((WorkFlowDefinition.Node)sel).NodeID : ((WorkFlowDefinition.BaseShape)sel).NodeID);
        }

        /// <summary>
        /// 在 from 上画一条线，再把它的终点拖到 to 上
        /// </summary>
        public WorkFlowDefinition.Line Connect(WorkFlowDefinition.BaseShape from, WorkFlowDefinition.BaseShape to)
        {
            // Style 0 draws a line; starting 5 px below the centre of from keeps the press inside
            // that step. The end is then dragged to 5 px below the top edge of to, on its
            // horizontal centre.
            WorkFlowDefinition.Line l = (WorkFlowDefinition.Line)Draw(0, Point.Add(from.Center, new Size(0, 5)));
            Drag(l.EndPoint, new Point(to.Center.X, to.Location.Y + 5));
            // Read again by id because the drag may have replaced the stored line object.
            return (WorkFlowDefinition.Line)El(l.NodeID);
        }

        /// <summary>
        /// 控件的私有字段
        /// </summary>
        public object Get(string field)
        {
            // GetField returns null for an unknown name, so a misspelt field ends in a
            // NullReferenceException here.
            return typeof(global::Layer.Layer).GetField(field, Any).GetValue(Layer);
        }

        /// <summary>
        /// 调用控件的私有方法
        /// </summary>
        public object Call(string method, params object[] args)
        {
            return typeof(global::Layer.Layer).GetMethod(method, Any).Invoke(Layer, args);
        }

        /// <summary>
        /// 按下的修饰键（Mono 的 Control.ModifierKeys 读 X11 键盘状态表）
        /// </summary>
        public static Keys Modifiers
        {
            set
            {
                // Reaches the X11 backend's keyboard object. The Keyboard field may be static or
                // belong to the backend instance returned by GetInstance.
                Type x11 = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
                FieldInfo kf = x11.GetField("Keyboard", Any);
                object kb = kf.GetValue(kf.IsStatic ? null : x11.GetMethod("GetInstance", Any).Invoke(null, null));
                byte[] table = (byte[])kb.GetType().GetField("key_state_table", Any).GetValue(kb);
                // Both modifier slots are overwritten on every set, so assigning Keys.None
                // releases Shift and Control together.
                table[0x10] = (byte)((value & Keys.Shift) != 0 ? 0x80 : 0);
                table[0x11] = (byte)((value & Keys.Control) != 0 ? 0x80 : 0);
            }
        }

        MouseEventArgs Args(Point p, MouseButtons b, int clicks)
        {
            return new MouseEventArgs(b, clicks, p.X, p.Y, 0);
        }

        public void Down(Point p, MouseButtons b = MouseButtons.Left, int clicks = 1)
        {
            // The panel3 field itself is passed as the sender, as the real event would supply it.
            Call("panel3_MouseDown", Get("panel3"), Args(p, b, clicks));
        }

        public void Move(Point p, MouseButtons b = MouseButtons.Left)
        {
            Call("panel3_MouseMove", Get("panel3"), Args(p, b, 0));
        }

        public void Up(Point p, MouseButtons b = MouseButtons.Left)
        {
            Call("panel3_MouseUp", Get("panel3"), Args(p, b, 1));
        }

        /// <summary>
        /// 单击（可带修饰键）
        /// </summary>
        public void Click(Point p, Keys mod = Keys.None)
        {
            Modifiers = mod;
            try
            {
                Down(p);
                Up(p);
            }
            finally
            {
                Modifiers = Keys.None;
            }
        }

        /// <summary>
        /// 按住左键从 from 拖到 to（经过中点，可带修饰键）
        /// </summary>
        public void Drag(Point from, Point to, Keys mod = Keys.None)
        {
            Modifiers = mod;
            try
            {
                Down(from);
                // The intermediate move uses the integer midpoint, so the handler sees movement
                // before the target. For example, (10,20) to (50,60) passes (30,40).
                Move(new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2));
                Move(to);
                Up(to);
            }
            finally
            {
                Modifiers = Keys.None;
            }
        }

        /// <summary>
        /// 组合键，经控件的 ProcessCmdKey
        /// </summary>
        public bool Key(Keys k)
        {
            // Builds a message on the control's handle and passes the combination as the key data;
            // the returned bool tells whether the control handled it.
            object[] args = { Message.Create(Layer.Handle, 0x100, IntPtr.Zero, IntPtr.Zero), k };
            return (bool)Call("ProcessCmdKey", args);
        }

        /// <summary>
        /// 下一个打开的模态窗体（提示框或对话框）交给 answer，按它返回的结果关闭
        /// </summary>
        public static void Answer(Func<Form, DialogResult> answer)
        {
            // The timer ticks on the UI thread while a modal loop runs, so Answer must be called
            // before the code that opens and blocks on the dialog.
            Timer t = new Timer { Interval = 50 };
            t.Tick += delegate
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.Modal);
                if (f != null)
                {
                    // Disposed before answering so only this one dialog is handled.
                    t.Dispose();
                    // Setting DialogResult on a modal form closes it and makes ShowDialog return
                    // that value.
                    f.DialogResult = answer(f);
                }
            };
            t.Start();
        }

        public void Dispose()
        {
            // Disposing the form also disposes the Layer it contains.
            Form.Dispose();
        }
    }
}
