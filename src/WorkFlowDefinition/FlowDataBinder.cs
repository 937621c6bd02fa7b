/*
 * Limits binary deserialization to an allow-list of types. The formatter calls BindToType with
 * each assembly name and type name. It resolves the type and passes it to the recursive IsAllowed
 * check. It throws SerializationException for any type that does not resolve or is not allowed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.Serialization;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 读文件与流程服务中 Base64 二进制属性时的类型限制：只允许流程数据所用的类型（本程序集的类型、
    /// 基本类型与枚举、坐标与颜色、控件设置表（含其版本号）及这些类型的列表和数组），其余类型抛出 SerializationException
    /// </summary>
    public class FlowDataBinder : SerializationBinder
    {
        private static readonly Type[] m_AllowedTypes = { typeof(string), typeof(Point), typeof(PointF), typeof(Color),
            typeof(DataTable), typeof(Version), typeof(List<>) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type t = Type.GetType(typeName + ", " + assemblyName);
            // A name that does not resolve is rejected the same way as a type that is not allowed.
            if (t == null || !IsAllowed(t))
            {
                throw new SerializationException("流程数据中不允许的类型：" + typeName);
            }
            return t;
        }

        private static bool IsAllowed(Type t)
        {
            if (t.IsArray)
            {
                return IsAllowed(t.GetElementType());
            }
            if (t.IsGenericType && !t.IsGenericTypeDefinition)
            {
                // A closed generic passes only if its definition and every type argument pass. For
                // example, List<Point> passes because both List<> and Point are listed, while
                // Dictionary<string,int> fails on its definition.
                return IsAllowed(t.GetGenericTypeDefinition()) && Array.TrueForAll(t.GetGenericArguments(), IsAllowed);
            }
            // Primitives and enums from any assembly pass, as does every type from this assembly.
            return t.IsPrimitive || t.IsEnum || Array.IndexOf(m_AllowedTypes, t) >= 0 || t.Assembly == typeof(FlowDataBinder).Assembly;
        }
    }
}
