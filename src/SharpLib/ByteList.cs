/*
 * Builds and parses byte buffers: writers append to the end of an internal list, and readers
 * consume from a cursor that starts at zero and only moves forward. Multi-byte integers go through
 * one shifting routine for each direction, little-endian by default, while floats use
 * BitConverter's machine byte order. Reading past the end throws instead of returning partial
 * data.
 */
using System;
using System.Collections.Generic;

namespace SharpLib
{
    /// <summary>
    /// Порядок байтов
    /// </summary>
    public enum Endianess
    {
        Little,
        Big
    }

    /// <summary>
    /// Построение и разбор байтового буфера: Add* дописывают в конец, Get* читают по порядку с начала
    /// </summary>
    public class ByteList
    {
        private List<byte> _list;
        /// <summary>
        /// Read cursor; Add* calls do not move it, so bytes appended after reading has started are
        /// read later, in order.
        /// </summary>
        private int _pos;

        public ByteList()
        {
            _list = new List<byte>();
            _pos = 0;
        }

        public ByteList(byte[] buffer)
        {
            // The bytes are copied into a new list, and a null buffer is treated as empty.
            _list = new List<byte>(buffer ?? new byte[0]);
            _pos = 0;
        }

        /// <summary>
        /// Все байты списка
        /// </summary>
        public byte[] Buffer
        {
            get { return _list.ToArray(); }
        }

        public byte[] ToBuffer()
        {
            return _list.ToArray();
        }

        // Запись ==========================================================

        public void AddByte8(byte value)
        {
            _list.Add(value);
        }

        public void AddByte16(UInt16 value, Endianess endianess = Endianess.Little)
        {
            AddValue(value, 2, endianess);
        }

        public void AddByte32(UInt32 value, Endianess endianess = Endianess.Little)
        {
            AddValue(value, 4, endianess);
        }

        public void AddFloat(float value)
        {
            _list.AddRange(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Ровно size байт из buffer: лишние отбрасываются, недостающие дополняются нулями
        /// </summary>
        public void AddBufferLimited(byte[] buffer, int size)
        {
            // Example: buffer {1,2,3} with size 5 appends 1,2,3,0,0; with size 2 it appends 1,2.
            for (int i = 0; i < size; i++)
                _list.Add((buffer != null && i < buffer.Length) ? buffer[i] : (byte)0);
        }

        private void AddValue(ulong value, int size, Endianess endianess)
        {
            for (int i = 0; i < size; i++)
            {
                // Little-endian writes the low byte first: 0x1234 with size 2 gives 34 12, and
                // big-endian gives 12 34.
                int shift = (endianess == Endianess.Little) ? i : size - 1 - i;
                _list.Add((byte)(value >> (8 * shift)));
            }
        }

        // Чтение ==========================================================

        public byte GetByte8()
        {
            return GetBuffer(1)[0];
        }

        public UInt16 GetByte16(Endianess endianess = Endianess.Little)
        {
            return (UInt16)GetValue(2, endianess);
        }

        public UInt32 GetByte32(Endianess endianess = Endianess.Little)
        {
            return (UInt32)GetValue(4, endianess);
        }

        public float GetFloat()
        {
            return BitConverter.ToSingle(GetBuffer(4), 0);
        }

        /// <summary>
        /// Следующие size байт; за концом списка - исключение
        /// </summary>
        public byte[] GetBuffer(int size)
        {
            // The check comes before anything is read, so a failed read leaves the cursor where it
            // was.
            if (_pos + size > _list.Count)
                throw new IndexOutOfRangeException("ByteList: недостаточно данных, позиция " + _pos + ", запрошено " + size);
            byte[] result = _list.GetRange(_pos, size).ToArray();
            _pos += size;
            return result;
        }

        private ulong GetValue(int size, Endianess endianess)
        {
            byte[] bytes = GetBuffer(size);
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                int shift = (endianess == Endianess.Little) ? i : size - 1 - i;
                // Mirrors AddValue: for big-endian bytes 12 34, 0x12 gets shift 1 and 0x34 gets
                // shift 0, which gives 0x1234.
                value |= (ulong)bytes[i] << (8 * shift);
            }
            return value;
        }
    }
}
