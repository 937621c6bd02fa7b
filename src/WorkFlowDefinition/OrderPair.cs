/*
 * Orders key/number pairs by number, then by key, so sorting needs no culture rules and gives the
 * same order on every machine.
 */
using System;

namespace WorkFlowDefinition
{
    /// <summary>
    /// 键与序号，按序号排序（序号相同时按键）
    /// </summary>
    public class OrderPair : IComparable<OrderPair>
    {
        private string m_Key;
        private int m_Value;

        public OrderPair(string key, int value)
        {
            m_Key = key;
            m_Value = value;
        }

        public string Key { get { return m_Key; } }

        public int Value { get { return m_Value; } }

        public int CompareTo(OrderPair other)
        {
            int c = m_Value.CompareTo(other.m_Value);
            // Ordinal comparison means equal numbers fall back to a char-by-char comparison of the
            // keys, so "B" sorts before "a".
            return c != 0 ? c : string.CompareOrdinal(m_Key, other.m_Key);
        }
    }
}
