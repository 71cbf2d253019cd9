/*
 * Holds the phone numbers of one communication direction and packs them into fixed ASCII slots
 * through Buffer. The constructor allocates the array and then calls Factory, so every slot starts
 * as an empty string. Read emits the slots in index order, and Write decodes each slot up to its
 * first zero byte.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Направление связи с PHONES_COUNT номерами телефонов (голосовая связь, прием DATA звонков).
    /// TOTAL_SIZE байт: каждый номер - PHONE_SIZE байт ASCII, дополненные нулями; более длинный
    /// номер обрезается.
    /// </summary>
    public class MirevelPhonePoint
    {
        public const Int32 PHONES_COUNT = 2;
        public const Int32 PHONE_SIZE = 16;
        public const Int32 TOTAL_SIZE = PHONES_COUNT * PHONE_SIZE;

        private String[] _phones;

        public String[] Phones
        {
            get { return _phones; }
            set { _phones = value; }
        }

        [XmlIgnore]
        public Byte[] Buffer
        {
            get { return Read(); }
            set { Write(value); }
        }

        public MirevelPhonePoint()
        {
            // The array must exist before Factory runs, because Factory loops over Phones.Length.
            Phones = new String[PHONES_COUNT];
            Factory();
        }

        public void Factory()
        {
            for (int i = 0; i < Phones.Length; ++i)
                Phones[i] = "";
        }

        private Byte[] Read()
        {
            ByteList list = new ByteList();
            // Encoding.ASCII replaces any non-ASCII character with '?' before the slot is written.
            for (int i = 0; i < PHONES_COUNT; ++i)
                list.AddBufferLimited(Encoding.ASCII.GetBytes(Phones[i]), PHONE_SIZE);
            return list.Buffer;
        }

        private void Write(Byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < PHONES_COUNT; ++i)
            {
                Byte[] phone = list.GetBuffer(PHONE_SIZE);
                // The first zero byte ends the number, and with no zero all 16 bytes are taken.
                // For example, the bytes '1', '2', '3', 0 give "123".
                int length = Array.IndexOf(phone, (Byte)0);
                Phones[i] = Encoding.ASCII.GetString(phone, 0, length < 0 ? PHONE_SIZE : length);
            }
        }
    }
}
