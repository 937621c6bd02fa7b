/*
 * Records which end of which line is attached to which point on which shape, with one Joint per
 * attached line end and one Relation per line. ProcessDefinition keys Relations by line id, writes
 * each Joint as its own XML object and regroups them on load. CheckWorkFlow reads each line's
 * source and target shapes through GetLineJoints.
 */
using System;
using System.Collections.Generic;

namespace WorkFlowDefinition
{
    #region 连接点

    /// <summary>
    /// 线的一个端点与图形的连接
    /// </summary>
    [Serializable]
    public class Joint
    {
        /// <summary>
        /// Load rebuilds joints through this constructor from the saved strings, so all six values
        /// must be present.
        /// </summary>
        public Joint(Guid lineID, int linePort, int linePoint, Guid shapeID, int shapePort, int shapePoint)
        {
            LineID = lineID;
            LinePort = linePort;
            LinePoint = linePoint;
            ShapeID = shapeID;
            ShapePort = shapePort;
            ShapePoint = shapePoint;
        }

        /// <summary>
        /// 线的ID
        /// </summary>
        public Guid LineID { get; set; }
        /// <summary>
        /// 线的端口：0 起点，1 终点
        /// </summary>
        public int LinePort { get; set; }
        /// <summary>
        /// 线上的点序号
        /// </summary>
        public int LinePoint { get; set; }
        /// <summary>
        /// 图形的ID
        /// </summary>
        public Guid ShapeID { get; set; }
        /// <summary>
        /// 图形的端口：0 输入，1 输出
        /// </summary>
        public int ShapePort { get; set; }
        /// <summary>
        /// 图形的连接点序号（ConnectPoints 的下标）
        /// </summary>
        public int ShapePoint { get; set; }
    }

    #endregion

    #region 连接关系

    /// <summary>
    /// 一条线的连接关系（至多两个连接点）
    /// </summary>
    [Serializable]
    public class Relation : List<Joint>
    {
        /// <summary>
        /// 线与指定图形的连接，没有时为 null
        /// </summary>
        public Joint Find(Guid lineID, Guid shapeID)
        {
            // Uses the base List predicate Find and returns the first joint matching both ids.
            return Find(delegate (Joint j) { return j.LineID == lineID && j.ShapeID == shapeID; });
        }

        /// <summary>
        /// 线的指定端口上的连接，没有时为 null
        /// </summary>
        public Joint Find(Guid lineID, int linePort)
        {
            int i = FindIndex(lineID, linePort);
            return i < 0 ? null : this[i];
        }

        /// <summary>
        /// 线的指定端口上的连接的序号，没有时为 -1
        /// </summary>
        public int FindIndex(Guid lineID, int linePort)
        {
            return FindIndex(delegate (Joint j) { return j.LineID == lineID && j.LinePort == linePort; });
        }

        /// <summary>
        /// Unlike List.Contains, this matches by line id and port rather than by joint instance.
        /// </summary>
        public bool Contains(Guid lineID, int linePort)
        {
            return FindIndex(lineID, linePort) >= 0;
        }

        /// <summary>
        /// 线两端连接的图形：[0] 起点（源），[1] 终点（目标），未连接为 Guid.Empty
        /// </summary>
        public Guid[] GetLineJoints(Guid lineID)
        {
            // Example: a line with a joint only on its start port, attached to shape A, yields {A,
            // Guid.Empty}; CheckWorkFlow then treats the line as having no target.
            Joint b = Find(lineID, ConnectPoint.BeginPoint), e = Find(lineID, ConnectPoint.EndPoint);
            return new Guid[] { b == null ? Guid.Empty : b.ShapeID, e == null ? Guid.Empty : e.ShapeID };
        }
    }

    #endregion
}
