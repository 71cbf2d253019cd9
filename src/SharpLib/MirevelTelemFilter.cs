/*
 * Holds the send rules of one telemetry channel and converts them to and from the byte block
 * exchanged with the device. Each rule is an enable flag with its own parameters: periodic
 * sending, sending on change, and sending when the value leaves a band. Buffer is the single
 * byte-level entry point. Reading it packs the eight properties in a fixed order through ByteList,
 * and assigning it unpacks them in that same order. Read, Write and TOTAL_SIZE must therefore stay
 * in step.
 */
using System;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Фильтр одного канала телеметрии первого типа (DeviceBlockSibTelem): отправка по времени, по
    /// отклонению и по выходу за пороги. TOTAL_SIZE байт: TimeEna 1, TimeMax 4, DeviationEna 1,
    /// DeviationDelta 4, DeviationTimeMin 4, ThresholdEna 1, ThresholdMax 4, ThresholdMin 4.
    /// </summary>
    public class MirevelTelemFilter
    {
        /// <summary>
        /// 1+4+1+4+4+1+4+4 = 23 bytes: three one-byte flags and five four-byte floats. Adding or
        /// reordering a field means changing this sum, Read and Write together.
        /// </summary>
        public const Int32 TOTAL_SIZE = 1 + 4 + 1 + 4 + 4 + 1 + 4 + 4;

        private Boolean _timeEna;
        private Single _timeMax;
        private Boolean _deviationEna;
        private Single _deviationDelta;
        private Single _deviationTimeMin;
        private Boolean _thresholdEna;
        private Single _thresholdMax;
        private Single _thresholdMin;

        /// <summary>
        /// Отправка не реже, чем раз в TimeMax секунд
        /// </summary>
        public Boolean TimeEna
        {
            get { return _timeEna; }
            set { _timeEna = value; }
        }

        public Single TimeMax
        {
            get { return _timeMax; }
            set { _timeMax = value; }
        }

        /// <summary>
        /// Отправка при изменении на DeviationDelta, но не чаще, чем раз в DeviationTimeMin секунд
        /// </summary>
        public Boolean DeviationEna
        {
            get { return _deviationEna; }
            set { _deviationEna = value; }
        }

        public Single DeviationDelta
        {
            get { return _deviationDelta; }
            set { _deviationDelta = value; }
        }

        public Single DeviationTimeMin
        {
            get { return _deviationTimeMin; }
            set { _deviationTimeMin = value; }
        }

        /// <summary>
        /// Отправка при выходе значения за пределы ThresholdMin..ThresholdMax
        /// </summary>
        public Boolean ThresholdEna
        {
            get { return _thresholdEna; }
            set { _thresholdEna = value; }
        }

        public Single ThresholdMax
        {
            get { return _thresholdMax; }
            set { _thresholdMax = value; }
        }

        public Single ThresholdMin
        {
            get { return _thresholdMin; }
            set { _thresholdMin = value; }
        }

        /// <summary>
        /// Excluded from XML serialization so the settings are stored once, through the public
        /// properties, and not again as a byte array. Each get builds a new array from the current
        /// property values.
        /// </summary>
        [XmlIgnore]
        public Byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        public MirevelTelemFilter()
        {
        }

        /// <summary>
        /// Turns every sending rule off and zeroes all of its parameters.
        /// </summary>
        public void Factory()
        {
            TimeEna = false;
            TimeMax = 0;
            DeviationEna = false;
            DeviationDelta = 0;
            DeviationTimeMin = 0;
            ThresholdEna = false;
            ThresholdMax = 0;
            ThresholdMin = 0;
        }

        private Byte[] Read()
        {
            ByteList list = new ByteList();
            // Flags are written as 1 or 0. On reading, any nonzero byte counts as enabled.
            list.AddByte8((Byte)(TimeEna ? 1 : 0));
            list.AddFloat(TimeMax);
            list.AddByte8((Byte)(DeviationEna ? 1 : 0));
            list.AddFloat(DeviationDelta);
            list.AddFloat(DeviationTimeMin);
            list.AddByte8((Byte)(ThresholdEna ? 1 : 0));
            list.AddFloat(ThresholdMax);
            list.AddFloat(ThresholdMin);
            return list.Buffer;
        }

        private void Write(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // Reads in exactly the order Read writes. A buffer built with another layout would
            // shift every later field.
            TimeEna = list.GetByte8() != 0;
            TimeMax = list.GetFloat();
            DeviationEna = list.GetByte8() != 0;
            DeviationDelta = list.GetFloat();
            DeviationTimeMin = list.GetFloat();
            ThresholdEna = list.GetByte8() != 0;
            ThresholdMax = list.GetFloat();
            ThresholdMin = list.GetFloat();
        }
    }
}
