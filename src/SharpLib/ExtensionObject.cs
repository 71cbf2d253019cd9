/*
 * Turns objects and integers into numbers and text: an object is parsed in base 10 from its
 * ToString, and an integer is written in a given radix in upper case.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Преобразования объектов (например Tag элемента) в числа и текст
    /// </summary>
    public static class ExtensionObject
    {
        public static UInt32 ToUInt32Ex(this object value)
        {
            if (value == null)
                return 0;
            return value.ToString().ToUInt32Ex(10);
        }

        public static string ToStringEx(this int value, int radix = 10)
        {
            return Convert.ToString(value, radix).ToUpperInvariant();
        }

        public static string ToStringEx(this uint value, int radix = 10)
        {
            // Widening to long stops values above int.MaxValue from printing as negative numbers
            // in radix 10.
            return Convert.ToString((long)value, radix).ToUpperInvariant();
        }
    }
}
