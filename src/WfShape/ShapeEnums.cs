using System.ComponentModel;

namespace WfShape
{
	/// <summary>
	/// 基本图形类型
	/// </summary>
	public enum BaseShapeType
	{
		/// <summary>
		/// Values are fixed; Graph stores them and stored shapes depend on them.
		/// </summary>
		Line = 0,
		Arc = 1,
		Bezier = 2,
		Circle = 3
	}

	/// <summary>
	/// 光标所处的位置
	/// </summary>
	public enum CursorLocation
	{
		None = 0,
		LineInnerPoint = 1,
		LineBeginPoint = 2,
		LineEndPoint = 3,
		LineOther = 4,
		/// <summary>
		/// Returned when a point falls inside a node's bounds.
		/// </summary>
		Shape = 5
	}

	/// <summary>
	/// 绘制模式
	/// </summary>
	public enum EmisDrawMode
	{
		Normal = 0,
		Select = 1,
		Drag = 2,
		/// <summary>
		/// Delete mode blanks the node's area instead of drawing its caption.
		/// </summary>
		Delete = 3,
		Fixed = 4
	}

	/// <summary>
	/// 移动类型
	/// </summary>
	public enum OffsetMode
	{
		Whole = 0,
		Point = 1,
		Part = 2,
		Fixed = 3
	}

	/// <summary>
	/// 图形样式
	/// </summary>
	[TypeConverter(typeof(ShapeStyleConvert))]
	public enum ShapeStyle
	{
		/// <summary>
		/// None is -1 so that 0 remains Line.
		/// </summary>
		None = -1,
		Line = 0,
		Start = 1,
		State = 2,
		Split = 3,
		Join = 4,
		End = 5
	}
}
