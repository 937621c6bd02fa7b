/*
 * Defines a value type for one drawing primitive and a drawable shape built from a list of such
 * primitives. Shape adds a picture and shading settings to BaseShape. Drawing calls DrawGraphPath
 * before reading gp, then adds the picture, centred text or a white fill, the outline, and handles
 * in Select mode. Moving works by copying each Graph out of shapeList, shifting its points and
 * rectangle, and storing it back. Shape also finds the nearest end point to a given position.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace WfShape
{
	#region 图形结构

	/// <summary>
	/// Holds a type tag plus whichever of four points, a bounds rectangle and begin/end angles that
	/// type uses. Each constructor zeroes the parts it does not take. As a struct, a copy taken
	/// from a list must be written back after edits.
	/// </summary>
	public struct Graph
	{
		BaseShapeType shapeType;
		PointF p1,p2,p3,p4;
		float BAngle,EAngle;
		RectangleF rect;
		/// <summary>
		/// Copies every field through the source's public properties.
		/// </summary>
		public Graph(Graph source)
		{
			this.shapeType = source.ShapeType;
			this.p1 = source.P1; this.p2 = source.P2;
			this.p3 = source.P3; this.p4 = source.P4;
			this.BAngle = source.BeginAngle;
			this.EAngle = source.EndAngle;
			this.rect = source.Rang;
		}
		public Graph(BaseShapeType type, RectangleF bounds)
		{
			shapeType = type;
			rect = bounds;
			p1 = new PointF();
			p2 = new PointF ();
			p3 = new PointF ();
			p4 = new PointF ();
			BAngle = 0;
			EAngle = 0;
		}
		public Graph(BaseShapeType type, PointF point1,PointF point2)
		{
			this.shapeType = type;
			p1 = point1;		p2 = point2;
			p3 = new PointF();	p4 = new PointF();
			BAngle = 0;
			EAngle = 0;
			rect = new RectangleF();
		}
		/// <summary>
		/// Angles are stored as given, with no normalising or range check.
		/// </summary>
		public Graph(BaseShapeType type, RectangleF bounds,float beginAngle,float endAngle)
		{
			shapeType = type;
			rect = bounds;
			BAngle = beginAngle;
			EAngle = endAngle;
			p1 = new PointF();	p2 = new PointF ();
			p3 = new PointF ();	p4 = new PointF ();
		}
		public Graph(BaseShapeType type, PointF point1,PointF point2,PointF point3,PointF point4)
		{
			shapeType = type;
			p1 = point1;		p2 = point2;
			p3 = point3;		p4 = point4;
			BAngle = 0;
			EAngle = 0;
			rect = new RectangleF();
		}	
		public BaseShapeType ShapeType{ get{ return shapeType;} }
		/// <summary>
		/// Settable so a moved rectangle can replace the old one.
		/// </summary>
		public RectangleF Rang
		{
			get{ return rect;}
			set{ rect = value;}
		}
		/// <summary>
		/// Angles are read-only and can only be set through a constructor.
		/// </summary>
		public float BeginAngle{ get{ return BAngle;} }
		public float EndAngle{ get{ return EAngle;} }
		public PointF P1
		{
			get{ return p1;}
			set{ p1 = value;	}		
		}
		public PointF P2
		{
			get{ return p2;}
			set{ p2 = value;}
		}
		public PointF P3
		{
			get{ return p3;}
			set{ p3 = value;}
		}
		public PointF P4
		{
			get{ return p4;}
			set{ p4 = value;}
		}
	}

	#endregion 图形结构

	#region 对象类
	public class Const
	{
		public const float PickRadius = 2.0f;
		public const float AngleZeroLimit = 1.0f;
		public const float LenthZeroLimit = 2.0f;
	}
	/// <summary>
	/// 图形对象实例。
	/// </summary>
	[Serializable]
	public class Shape:BaseShape
	{
		#region	私有字段
		private Bitmap m_Picture;			//图片图象
 		private int sMode;					//闪烁模型
		private float sMid;					//闪烁中值
		private float sSpeed;				//闪烁速度
		private int eAngle;					//闪烁角度
		#endregion 

		#region 构造函数
		/// <summary>
		/// A new shape starts with an empty winding-fill path and shading mode 0, mid 0.1, speed
		/// 1.0 and angle 0.
		/// </summary>
		public Shape():base(new GraphicsPath(FillMode.Winding))
		{
			sMode = 0;sMid = 0.1f;
			sSpeed =1.0f;eAngle=0;
		}
		/// <summary>
		/// Wraps an already cloned BaseShape and resets shading to defaults. Clone then overwrites
		/// those defaults.
		/// </summary>
		private Shape(BaseShape bShape):base(bShape)
		{
			sMode = 0;sMid = 0.1f;
			sSpeed =1.0f;eAngle=0;
		}
		#endregion 

		#region 属性
		public Bitmap Picture{ get{ return m_Picture;} set{ m_Picture = value;}}
		public int ShadeMode{ get{ return sMode;} set{ sMode = value;}}
		public float ShadeMid{ get{ return sMid;} set{ sMid = value;}}
		public float ShadeSpeed{ get{ return sSpeed;} set{ sSpeed = value;}}
		public int EddyAngle{ get{ return eAngle;} set{ eAngle = value;}}
		#endregion

		#region 公有方法
		/// <summary>
		/// 克隆当前实例。以便可以私立新的实例
		/// </summary>
		/// <returns>当前实例的一个副本</returns>
		public override BaseShape Clone()
		{
			// base.Clone copies the inherited state, and the Shape-only fields are copied after
			// it. The Bitmap reference is shared, not duplicated, so disposing it affects both
			// shapes.
			Shape baseS = new Shape(base.Clone());
			baseS.Picture = m_Picture;
			baseS.ShadeMid = this.sMid;
			baseS.ShadeMode = this.sMode;
			baseS.ShadeSpeed = this.sSpeed;
			baseS.EddyAngle = this.eAngle;
			baseS.DrawStyle = this.DrawStyle;
			return baseS;
		}
		/// <summary>
		/// 基本的绘制方法,最基本的绘制方法
		/// </summary>
		/// <param name="G">以此图形图像作为绘制画布</param>
		public override void DrawGraph(Graphics G)
		{
 			DrawGraph(G,EmisDrawMode.Normal);
		}
		/// <summary>
		/// 主要的绘制方法,依据的绘制模式不同而进行绘制
		/// </summary>
		/// <param name="G">以此图形图像作为绘制画布</param>
		/// <param name="dMode">
		/// 绘制模式,指明了当前图形对象的绘制样式.
		/// </param>
		public override void DrawGraph(Graphics G,EmisDrawMode dMode)
		{
			{
			DrawGraphPath();  
			}
			if(m_Picture!=null)
			{
				// Insets the picture by a quarter of Height on both axes. For example, Height 42
				// gives 42/4 = 10 by integer division, drawn at (LeftD+10, TopD+10).
				G.DrawImage(m_Picture,new Point(LeftD+this.Height/4 ,TopD+this.Height/4));
			}
			// Delete mode paints the bounds white instead of drawing text. The outline is still
			// drawn afterwards with the pen for Delete.
			if(dMode == EmisDrawMode.Delete)
				G.FillRectangle(Brushes.White,gp.GetBounds());
			else
			{
				RectangleF bound = gp.GetBounds();
				// NoClip lets long text spill past the bounds. The text is centred both
				// horizontally and vertically.
				StringFormat sf = new StringFormat(StringFormatFlags.NoClip);
				sf.Alignment =  StringAlignment.Center;
				sf.LineAlignment =  StringAlignment.Center;
				SolidBrush brush = new SolidBrush(tColor);
				G.DrawString(m_Text,tFont,brush,bound,sf);
				brush.Dispose();
				sf.Dispose();
			}
			Pen pen = GetPen(dMode);
			G.DrawPath(pen,gp);
			pen.Dispose();
			// Only Select adds handles: 6x6 gray squares centred on end points and 4x4 blue
			// squares on extra points.
			switch( dMode )
			{
				case EmisDrawMode.Select:
				{	
					for (int i = 0; i < EndPoints.Count; i++)
						G.FillRectangle(Brushes.DimGray, EndPoints[i].X - 3, EndPoints[i].Y - 3, 6, 6);
					for (int i = 0; i < ExtraPoints.Count; i++)
						G.FillRectangle(Brushes.Blue,ExtraPoints[i].X - 2,ExtraPoints[i].Y - 2, 4,4);
				}
				break;
			}
		}
		/// <summary>
		/// 返回点的定位
		/// 根据文字方式的定位和图形处理方式的不同
		/// Shape类重载不定义ShapeTextRectBounds
		/// </summary>
		/// <param name="pt">待定位的点</param>
		/// <returns>该点所处的位置</returns>
		public override CursorLocation GetPointLocation(PointF pt)
		{
			// The hit test uses the bounding rectangle, so a point inside it but outside the path
			// still returns Shape.
			if(ShapeRectBounds.Contains(pt))
				return CursorLocation.Shape;
			return CursorLocation.None;
		}
		/// <summary>
		/// 将当前整个图形从源点位置移动到目标点,不区分偏移点的概念
		/// </summary>
		/// <param name="spf">源点Src Point</param>
		/// <param name="dpf">目标点Dest Point</param>
		public override void Offset(PointF spf,PointF dpf)
		{
			Offset(spf,dpf,OffsetMode.Whole);
		}
		/// <summary>
		/// 将当前整个图形从源点位置移动到目标点,不区分偏移点的概念
		/// </summary>
		/// <param name="spf">源点Src Point</param>
		/// <param name="dpf">目标点Dest Point</param>
		public override void Offset(PointF spf,PointF dpf,OffsetMode om)
		{
			// The delta is truncated toward zero, so 3.7 becomes 3 and -2.5 becomes -2. Fractional
			// drags therefore lose motion.
			int dx = (int)(dpf.X - spf.X);
			int dy = (int)(dpf.Y - spf.Y);
			// Only Whole moves anything. Other modes leave the shape unchanged.
			switch(om)
			{
				case OffsetMode.Whole:
					OffsetShape(dx,dy);
					break;
			}
		}
		/// <summary>
		/// 按指定的位置距离最近的输出点
		/// </summary>
		/// <param name="Pt">指定的位置点</param>
		/// <returns>距离最近的输出点</returns>
		public PointF NearEndPoint(PointF Pt)
		{
			// Only odd indices (1, 3, 5 and so on) are compared. With four points, indices 1 and 3
			// are measured and the nearer one is returned. On a tie, the lower index wins because
			// the comparison is strict.
			int icount = EndPoints.Count;
			if(icount == 0 ) return PointF.Empty;
			if(icount == 1 ) return EndPoints[0];
			// Even slots stay 0 and are never read.
			float[] fLen = new float[icount];
			for(int i=1;i<EndPoints.Count;i+=2)
				fLen[i] =DistPtoP(EndPoints[i],Pt);
			// With exactly one end point the only point was returned above.
			float fEnd = fLen[1];
			int k = 1;
			for(int i =3;i<fLen.Length;i+=2)
			{
				if(fEnd > fLen[i])
				{
					fEnd = fLen[i];
					k = i;
				}
			}
			return EndPoints[k];
		}
		#endregion 

		#region 私有方法
		private float DistPtoP(PointF P1,PointF P2)
		{
			// Euclidean distance. For example, (0,0) to (3,4) gives 5.
			float sx = P2.X-P1.X,sy = P2.Y-P1.Y;
			return (float)Math.Sqrt(sx*sx+sy*sy);
		}
		private Pen GetPen(EmisDrawMode edm)
		{
			// The caller owns the returned pen and must dispose of it.
			return GetDrawPen(edm);
		}
		private void OffsetShape(int dx,int dy)
		{
			RectangleF rc;
			for(int i=0;i < shapeList.Count; i++)
			{
				Graph newG = shapeList[i];
				// A point equal to (0,0) counts as empty and is not moved, so a real point at the
				// origin stays put.
				if(!newG.P1.IsEmpty)
					newG.P1 = PointF.Add(newG.P1,new SizeF(dx,dy));
				if(!newG.P2.IsEmpty)
					newG.P2 = PointF.Add(newG.P2,new SizeF(dx,dy));
				if(!newG.P3.IsEmpty)
					newG.P3 = PointF.Add(newG.P3,new SizeF(dx,dy));
				if(!newG.P4.IsEmpty)
					newG.P4 = PointF.Add(newG.P4,new SizeF(dx,dy));
				// RectangleF.IsEmpty is true when the width or height is zero or less, so such
				// rectangles are not shifted.
				if(!newG.Rang.IsEmpty)
				{
					rc = newG.Rang;
					rc.Offset(dx,dy);
					newG.Rang = rc;
				}
					// Stores the shifted copy back into the list. Without this, the struct edits
					// would be lost.
					shapeList[i] = newG;
			}
			return;
		}


		#endregion 
	}
	#endregion 
}
