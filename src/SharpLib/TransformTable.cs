using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Таблица калибровки второго типа: TotalPoints точек из POINTS_MAX (вход - реальное значение).
    /// TOTAL_SIZE байт: TotalPoints 2, затем все POINTS_MAX пар по MirevelCalibPair.TOTAL_SIZE байт;
    /// пары за TotalPoints передаются как есть.
    /// </summary>
    public class TransformTable
    {
        /// <summary>
        /// Наибольшее число точек таблицы (вкладка калибровки допускает 64)
        /// </summary>
        public const Int32 POINTS_MAX = 64;
        public const Int32 TOTAL_SIZE = 2 + POINTS_MAX * MirevelCalibPair.TOTAL_SIZE;

        private UInt16 _totalPoints;
        private MirevelCalibPair[] _points;

        public UInt16 TotalPoints
        {
            get { return _totalPoints; }
            set { _totalPoints = value; }
        }

        public MirevelCalibPair[] Points
        {
            get { return _points; }
            set { _points = value; }
        }

        [XmlIgnore]
        public Byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        public TransformTable()
        {
            Points = new MirevelCalibPair[POINTS_MAX];
            for (int i = 0; i < Points.Length; ++i)
                Points[i] = new MirevelCalibPair();
        }

        /// <summary>
        /// Пустая таблица
        /// </summary>
        public void Factory()
        {
            TotalPoints = 0;
            for (int i = 0; i < Points.Length; ++i)
                Points[i].Factory();
        }

        private Byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddByte16(TotalPoints, Endianess.Little);
            for (int i = 0; i < POINTS_MAX; ++i)
                list.AddBufferLimited(Points[i].Buffer, MirevelCalibPair.TOTAL_SIZE);
            return list.Buffer;
        }

        private void Write(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            UInt16 totalPoints = list.GetByte16(Endianess.Little);
            // Число точек не больше числа хранимых пар.
            if (totalPoints > POINTS_MAX)
                totalPoints = POINTS_MAX;
            TotalPoints = totalPoints;
            for (int i = 0; i < POINTS_MAX; ++i)
                Points[i].Buffer = list.GetBuffer(MirevelCalibPair.TOTAL_SIZE);
        }
    }
}
