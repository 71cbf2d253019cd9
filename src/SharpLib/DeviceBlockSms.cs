/*
 * Converts the four SMS phone numbers to and from the device block. OnRead writes each number into
 * a fixed PHONE_SIZE field through DeviceBlockText.AddString, and OnWrite reads the fields back in
 * the same order.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Блок SMS: номера телефонов, на которые устройство отправляет SMS-сообщения; "" - номер не
    /// задан. Раскладка (TOTAL_SIZE байт): PHONES_COUNT номеров по PHONE_SIZE байт, как номера
    /// MirevelPhonePoint.
    /// </summary>
    public class DeviceBlockSms : DeviceBlockBase
    {
        public const int PHONES_COUNT = 4;
        public const int PHONE_SIZE = MirevelPhonePoint.PHONE_SIZE;
        public const int TOTAL_SIZE = PHONES_COUNT * PHONE_SIZE;

        private string[] _phones;

        public string[] Phones
        {
            get { return _phones; }
            set { _phones = value; }
        }

        public DeviceBlockSms()
            : base(DeviceBlockBaseTyp.Sms)
        {
            Phones = new string[PHONES_COUNT];
            // Calling OnFactory here gives each slot an empty string, so no element of Phones is
            // null before the first write.
            OnFactory();
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Phones.Length; i++)
                Phones[i] = "";
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < PHONES_COUNT; i++)
                DeviceBlockText.AddString(list, Phones[i], PHONE_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // The length is checked explicitly, so a short buffer returns false and leaves Phones
            // unchanged; bytes past TOTAL_SIZE are not read.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < PHONES_COUNT; i++)
                Phones[i] = DeviceBlockText.GetString(list, PHONE_SIZE);
            return true;
        }
    }
}
