/*
 * Shared binary readers for the record classes. Each one reads a value from a byte array at a
 * caller-held index, moves the index past it and returns true. When the bytes run short or a
 * length is out of range, it logs through Program.TraceMod and returns false. Numbers are decoded
 * with BitConverter, so they follow the machine's byte order. Strings and blobs carry a 4-byte
 * Int32 length prefix and are capped at 4096 bytes.
 */
using System;
using System.Text;

namespace SharpLib
{
    public class MS_Base
    {
        public MS_Base()
        {


        }

        /// <summary>
        /// Unlike the other readers it is static and public, so it can be used without an instance.
        /// It needs 4 bytes from idx, and on failure it leaves both Val and idx unchanged.
        /// </summary>
        static public bool LoadBytes_Int32(byte[] inBuf, ref int idx, ref int Val)
        {
            if ((inBuf.Length - idx) < sizeof(int))
            {
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_Int32 - недостаточная длина блока данных!, позиция " + idx.ToString());
                return false;
            }
            Val = BitConverter.ToInt32(inBuf, idx);
            idx += sizeof(int);
            return true;
        }

        /// <summary>
        /// Needs 8 bytes from idx; on failure it leaves Val and idx unchanged.
        /// </summary>
        protected bool LoadBytes_Double(byte[] inBuf, ref int idx, ref double Val)
        {
            if ((inBuf.Length - idx) < sizeof(double))
            {
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_Double - недостаточная длина блока данных!, позиция " + idx.ToString());
                return false;
            }
            Val = BitConverter.ToDouble(inBuf, idx);
            idx += sizeof(double);
            return true;
        }

        /// <summary>
        /// Layout example: a prefix of 3 followed by 3 bytes moves idx by 7. A prefix of 0 yields
        /// "" and moves idx by 4 only.
        /// </summary>
        protected bool LoadBytes_String(byte[] inBuf, ref int idx, ref string strVal)
        {
            if ((inBuf.Length - idx) < sizeof(int))
            {
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_String - недостаточная длина блока данных длины строки!, позиция " + idx.ToString());
                return false;
            }
            int nLength = BitConverter.ToInt32(inBuf, idx);
            idx += sizeof(int);
            // The value is cleared before the range checks, so every later failure leaves strVal
            // as "" instead of its old value. Only the short-prefix failure above leaves it
            // untouched.
            strVal = "";
            if (nLength == 0)
            {
                return true;
            }
            // A negative length or one over 4096 fails with idx already past the prefix.
            if (nLength < 0 || nLength > 4096)
            {
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_String - превышение ограничения на длину строки!, позиция " + idx.ToString());
                return false;
            }
            if (inBuf.Length - idx < nLength)
            {
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_String - недостаточная длина блока данных для загрузки строки!, позиция " + idx.ToString());
                return false;
            }
            try
            {
                // Bytes are decoded as code page 1251, one byte per character.
                strVal = Encoding.GetEncoding(1251).GetString(inBuf, idx, nLength);
            }
            catch (Exception e)
            {
                // Even on a decode failure the cursor skips the string body, so idx points at the
                // next field although false is returned.
                idx += nLength;
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_String преобразования - " + e.Message + ", позиция " + idx.ToString());
                return false;
            }
            idx += nLength;
            return true;
        }

        protected bool LoadBytes_Data(byte[] inBuf, ref int idx, ref byte[] arrVal)
        {
            if ((inBuf.Length - idx) < sizeof(int))
            {
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_Data - недостаточная длина блока данных длины строки!, позиция " + idx.ToString());
                return false;
            }
            int nLength = BitConverter.ToInt32(inBuf, idx);
            idx += sizeof(int);
            // As with strings, the target is reset to an empty array before validation, so a zero
            // length yields an empty array rather than null.
            arrVal = new byte[0];
            if (nLength == 0)
            {
                return true;
            }
            if (nLength < 0 || nLength > 4096)
            {
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_Data - превышение ограничения на длину данных!, позиция " + idx.ToString());
                return false;
            }
            if ((inBuf.Length - idx) < nLength)
            {
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_Data - недостаточная длина блока данных для загрузки!, позиция " + idx.ToString());
                return false;
            }
            arrVal = new byte[nLength];
            Array.Copy(inBuf, idx, arrVal, 0, nLength);
            idx += nLength;
            return true;
        }

        protected bool LoadBytes_Time(byte[] inBuf, ref int idx, ref DateTime timeVal)
        {
            // Consumes a fixed 8-byte slot but decodes only 7 bytes: byte 0 is second, 1 minute, 2
            // hour, 3 day, 4 month, and bytes 5-6 are the year as Int16. Byte 7 is skipped.
            if ((inBuf.Length - idx) < sizeof(double))
            {
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_Time - недостаточная длина блока данных!, позиция " + idx.ToString());
                return false;
            }
            try
            {
                timeVal = new DateTime(BitConverter.ToInt16(inBuf, idx + 5), inBuf[idx + 4], inBuf[idx + 3], inBuf[idx + 2], inBuf[idx + 1], inBuf[idx + 0]);
            }
            catch (Exception e) 
            {
                // An impossible value such as month 13 makes the DateTime constructor throw. The
                // error is logged and a default DateTime is stored, and the method still returns
                // true, so a bad timestamp never aborts a record.
                Program.TraceMod(DebugLevel.Error, "App", "Ошибка LoadBytes_Time - " + e.Message + ", позиция " + idx.ToString());
                timeVal = new DateTime();
            }
            idx += sizeof(double);
            return true;
        }
    }
}
