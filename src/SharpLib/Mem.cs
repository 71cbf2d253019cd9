/*
 * Helpers for byte arrays: comparing and cloning with null handled, copying, and writing a 64-bit
 * value in either byte order.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Операции с байтовыми буферами
    /// </summary>
    public static class Mem
    {
        public static bool Compare(byte[] a, byte[] b)
        {
            // Two nulls are equal; a null and an array are not.
            if (a == null || b == null)
                return a == b;
            if (a.Length != b.Length)
                return false;
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        public static void Copy(byte[] dest, int destOffset, byte[] src, int srcOffset, int count)
        {
            // The destination comes before the source, the reverse of Array.Copy.
            Array.Copy(src, srcOffset, dest, destOffset, count);
        }

        public static byte[] Clone(byte[] buffer)
        {
            if (buffer == null)
                return null;
            return (byte[])buffer.Clone();
        }

        /// <summary>
        /// Запись 64-битного значения в буфер с заданным порядком байтов
        /// </summary>
        public static void PutByte64(byte[] buffer, int offset, ulong value, Endianess endianess)
        {
            for (int i = 0; i < 8; i++)
            {
                int idx = (endianess == Endianess.Little) ? i : 7 - i;
                // Byte i holds bits 8*i and up. Little puts it at offset+i and Big at offset+7-i,
                // so 0x0102030405060708 starts with 08 in Little and 01 in Big.
                buffer[offset + idx] = (byte)(value >> (8 * i));
            }
        }
    }
}
