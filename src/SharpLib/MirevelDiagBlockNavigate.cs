/*
 * Describes the navigation receiver block. Enums name the receiver state and motion codes, and the
 * block class packs state bytes, two coordinates, altitude, speed, course and a timestamp into one
 * byte array and back. Coordinates and timestamp are separate objects, created in the constructor,
 * whose Buffer is copied in and out; the scalar fields are written directly. OnRead and OnWrite
 * must keep the same field order.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Состояние приемника GPS/ГЛОНАСС
    /// </summary>
    public enum DiagNaviState
    {
        [Description("Выключен")]
        Off = 0,
        [Description("Поиск спутников")]
        Search = 1,
        [Description("Координаты 2D")]
        Fix2D = 2,
        [Description("Координаты 3D")]
        Fix3D = 3,
        [Description("Ошибка приемника")]
        Error = 4
    }

    /// <summary>
    /// Движение по данным навигации
    /// </summary>
    public enum DiagNaviMotion
    {
        [Description("Стоянка")]
        Stop = 0,
        [Description("Движение")]
        Move = 1
    }

    /// <summary>
    /// Навигация (GPS/ГЛОНАСС).
    /// Раскладка (TOTAL_SIZE = 26 байт): State (1), Valid (1), SatCount (1), Motion (1), Lat (4),
    /// Lon (4), HeightOverTheSea (Int16, 2, м), Speed (float, 4, км/ч), Course (float, 4, °),
    /// Datetime (4).
    /// </summary>
    public class MirevelDiagBlockNavigate : MirevelDiagBlockBase
    {
        /// <summary>
        /// The sum covers four status bytes, two coordinate records, a 2-byte altitude, two 4-byte
        /// floats and the date-time record; with 4-byte coordinate and date-time records this gives
        /// 4 + 8 + 2 + 4 + 4 + 4 = 26.
        /// </summary>
        public const int TOTAL_SIZE = 4 + 2 * MirevelDiagCoord.TOTAL_SIZE + 2 + 4 + 4 + MirevelDiagDateTime.TOTAL_SIZE;

        private DiagNaviState _state;
        private byte _valid;
        private byte _satCount;
        private DiagNaviMotion _motion;
        private MirevelDiagCoord _lat;
        private MirevelDiagCoord _lon;
        private short _heightOverTheSea;
        private float _speed;
        private float _course;
        private MirevelDiagDateTime _datetime;

        public DiagNaviState State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Координаты достоверны (не 0)
        /// </summary>
        public byte Valid
        {
            get { return _valid; }
            set { _valid = value; }
        }

        public byte SatCount
        {
            get { return _satCount; }
            set { _satCount = value; }
        }

        public DiagNaviMotion Motion
        {
            get { return _motion; }
            set { _motion = value; }
        }

        public MirevelDiagCoord Lat
        {
            get { return _lat; }
            set { _lat = value; }
        }

        public MirevelDiagCoord Lon
        {
            get { return _lon; }
            set { _lon = value; }
        }

        public short HeightOverTheSea
        {
            get { return _heightOverTheSea; }
            set { _heightOverTheSea = value; }
        }

        public float Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }

        public float Course
        {
            get { return _course; }
            set { _course = value; }
        }

        public MirevelDiagDateTime Datetime
        {
            get { return _datetime; }
            set { _datetime = value; }
        }

        public MirevelDiagBlockNavigate()
            : base(MirevelDiagBlockTyp.Navigate)
        {
            // These objects must exist before OnRead or OnWrite runs, because both methods use
            // their Buffer property directly.
            Lat = new MirevelDiagCoord();
            Lon = new MirevelDiagCoord();
            Datetime = new MirevelDiagDateTime();
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8((byte)State);
            list.AddByte8(Valid);
            list.AddByte8(SatCount);
            list.AddByte8((byte)Motion);
            list.AddBufferLimited(Lat.Buffer, MirevelDiagCoord.TOTAL_SIZE);
            list.AddBufferLimited(Lon.Buffer, MirevelDiagCoord.TOTAL_SIZE);
            // Altitude is signed but sent as 16 unsigned bits: -5 m becomes 0xFFFB here and is
            // turned back into -5 by the short cast in OnWrite.
            list.AddByte16((ushort)HeightOverTheSea);
            list.AddFloat(Speed);
            list.AddFloat(Course);
            list.AddBufferLimited(Datetime.Buffer, MirevelDiagDateTime.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // A short buffer is rejected before State or any other field is assigned.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            // Unknown codes are not checked: a state byte of 7 is stored as an undefined
            // DiagNaviState value.
            State = (DiagNaviState)list.GetByte8();
            Valid = list.GetByte8();
            SatCount = list.GetByte8();
            Motion = (DiagNaviMotion)list.GetByte8();
            // Lat and Lon keep their objects and only receive new bytes; with 4-byte coordinates,
            // Lat is read from bytes 4..7 and Lon from 8..11.
            Lat.Buffer = list.GetBuffer(MirevelDiagCoord.TOTAL_SIZE);
            Lon.Buffer = list.GetBuffer(MirevelDiagCoord.TOTAL_SIZE);
            HeightOverTheSea = (short)list.GetByte16();
            // Speed is read at byte 14 and Course at byte 18, each as a 4-byte float.
            Speed = list.GetFloat();
            Course = list.GetFloat();
            Datetime.Buffer = list.GetBuffer(MirevelDiagDateTime.TOTAL_SIZE);
            return true;
        }
    }
}
