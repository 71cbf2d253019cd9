/*
 * Holds a device timestamp as unsigned seconds since the Unix epoch, packed as one 32-bit field
 * through Buffer. ToDateTime converts it to local time on request.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Время, переданное устройством: секунды от 1970-01-01 00:00:00 UTC (UInt32, TOTAL_SIZE = 4
    /// байта)
    /// </summary>
    public class MirevelDiagDateTime
    {
        public const int TOTAL_SIZE = 4;

        private uint _seconds;

        public uint Seconds
        {
            get { return _seconds; }
            set { _seconds = value; }
        }

        public byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        /// <summary>
        /// Местное время
        /// </summary>
        public DateTime ToDateTime()
        {
            // Builds the epoch as a UTC DateTime, adds Seconds, then converts with the machine's
            // time zone. For example, Seconds = 3600 is one hour after the epoch in UTC, and
            // ToLocalTime then shifts it by the local offset.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(Seconds).ToLocalTime();
        }

        private byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddByte32(Seconds);
            return list.Buffer;
        }

        private void Write(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            Seconds = list.GetByte32();
        }
    }
}
