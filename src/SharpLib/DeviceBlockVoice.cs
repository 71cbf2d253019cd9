/*
 * Holds the voice-call block: two phone points and four autoanswer bytes, converted to and from
 * one fixed-size image. OnRead writes each point's Buffer at its fixed size, followed by the
 * autoanswer bytes. OnWrite first copies exactly TOTAL_SIZE bytes of the input, then splits that
 * copy back in the same order. OnFactory resets the existing point objects and zeroes the flags.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Голосовая связь: номера телефонов основной (Points[0]) и резервной (Points[1]) сети и
    /// автоответ на звонок с каждого из них (Autoanswer_сеть_телефон, не 0 - включен).
    /// Раскладка: POINTS_COUNT направлений по MirevelPhonePoint.TOTAL_SIZE байт, затем Autoanswer_1_1,
    /// Autoanswer_1_2, Autoanswer_2_1, Autoanswer_2_2 по байту.
    /// </summary>
    public class DeviceBlockVoice : DeviceBlockBase
    {
        public const Int32 POINTS_COUNT = 2;
        /// <summary>
        /// Two fixed-size points plus one byte for each of the four autoanswer flags.
        /// </summary>
        public const Int32 TOTAL_SIZE = POINTS_COUNT * MirevelPhonePoint.TOTAL_SIZE + 4;

        /// <summary>
        /// OnRead and OnWrite loop up to POINTS_COUNT rather than Points.Length, so an array
        /// assigned through the setter needs at least two non-null points.
        /// </summary>
        private MirevelPhonePoint[] _points;
        private Byte _autoanswer_1_1;
        private Byte _autoanswer_1_2;
        private Byte _autoanswer_2_1;
        private Byte _autoanswer_2_2;

        public MirevelPhonePoint[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public Byte Autoanswer_1_1
        {
            get { return _autoanswer_1_1; }
            set { _autoanswer_1_1 = value; }
        }

        public Byte Autoanswer_1_2
        {
            get { return _autoanswer_1_2; }
            set { _autoanswer_1_2 = value; }
        }

        public Byte Autoanswer_2_1
        {
            get { return _autoanswer_2_1; }
            set { _autoanswer_2_1 = value; }
        }

        public Byte Autoanswer_2_2
        {
            get { return _autoanswer_2_2; }
            set { _autoanswer_2_2 = value; }
        }

        public DeviceBlockVoice()
            : base(DeviceBlockBaseTyp.Voice)
        {
            // Each entry gets its own object, since OnFactory and OnWrite change the points in
            // place.
            Points = new MirevelPhonePoint[POINTS_COUNT];
            for (int i = 0; i < Points.Length; ++i)
                Points[i] = new MirevelPhonePoint();
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Points.Length; ++i)
                Points[i].Factory();
            Autoanswer_1_1 = 0;
            Autoanswer_1_2 = 0;
            Autoanswer_2_1 = 0;
            Autoanswer_2_2 = 0;
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < POINTS_COUNT; ++i)
                list.AddBufferLimited(Points[i].Buffer, MirevelPhonePoint.TOTAL_SIZE);
            list.AddByte8(Autoanswer_1_1);
            list.AddByte8(Autoanswer_1_2);
            list.AddByte8(Autoanswer_2_1);
            list.AddByte8(Autoanswer_2_2);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Короткий буфер отвергается до изменения номеров.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            // The points are assigned from the trimmed copy, not from buffer itself, in the same
            // order OnRead wrote them.
            for (int i = 0; i < POINTS_COUNT; ++i)
                Points[i].Buffer = list.GetBuffer(MirevelPhonePoint.TOTAL_SIZE);
            Autoanswer_1_1 = list.GetByte8();
            Autoanswer_1_2 = list.GetByte8();
            Autoanswer_2_1 = list.GetByte8();
            Autoanswer_2_2 = list.GetByte8();
            return true;
        }
    }
}
