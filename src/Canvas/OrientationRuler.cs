/*
 * Declares three int-backed option sets with values starting at zero: horizontal or vertical
 * orientation, five measuring units, and top/left, middle or bottom/right alignment.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Resources;

namespace Canvas
{
	#region Enumerations

	public enum enumOrientation : int
	{
		orHorizontal,
		orVertical
	}

	public enum enumScaleMode : int
	{
		smPoints,
		smPixels,
		smCentimetres,
		smInches,
		smMillimetres
	}

	public enum enumRulerAlignment : int
	{
		raTopOrLeft,
		raMiddle,
		raBottomOrRight
	}

	#endregion
}
