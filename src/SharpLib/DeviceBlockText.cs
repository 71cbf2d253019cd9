using System;
using System.Text;

namespace SharpLib
{
    /// <summary>
    /// Поля блоков конфигурации фиксированного размера: строки (ANSI, дополняются нулями, читаются
    /// до первого нуля) и IP-адреса (4 байта, первый байт - первое число адреса).
    /// </summary>
    internal static class DeviceBlockText
    {
        /// <summary>
        /// Ровно size байт: длинная строка обрезается, короткая дополняется нулями
        /// </summary>
        public static void AddString(ByteList list, string text, int size)
        {
            list.AddBufferLimited(Encoding.Default.GetBytes(text ?? ""), size);
        }

        public static string GetString(ByteList list, int size)
        {
            byte[] buffer = list.GetBuffer(size);
            int len = Array.IndexOf(buffer, (byte)0);
            if (len < 0)
                len = size;
            return Encoding.Default.GetString(buffer, 0, len);
        }

        /// <summary>
        /// Текст, не являющийся адресом из четырех чисел, передается как 0.0.0.0
        /// </summary>
        public static void AddIp(ByteList list, IpAddr ip)
        {
            string[] parts = (ip == null || ip.Text == null) ? new string[0] : ip.Text.Split('.');
            for (int i = 0; i < 4; i++)
                list.AddByte8(parts.Length == 4 ? parts[i].ToByteEx() : (byte)0);
        }

        public static void GetIp(ByteList list, IpAddr ip)
        {
            byte[] b = list.GetBuffer(4);
            ip.Text = b[0] + "." + b[1] + "." + b[2] + "." + b[3];
        }
    }
}
