/*
 * Converts Bluetooth settings to the device's fixed byte layout and back. OnRead packs the state
 * byte, the UTF-8 name, the MAC bytes and the ASCII PIN into a ByteList in that order. OnWrite
 * takes the first TOTAL_SIZE bytes and reads the same fields in the same order, using
 * BytesToString to cut the zero padding off the strings. OnFactory restores the defaults.
 */
using System;
using System.Globalization;
using System.Text;

namespace SharpLib
{
    /// <summary>
    /// Bluetooth: состояние (1 - включен), имя, адрес и PIN-код сопрягаемого устройства.
    /// Раскладка: BlueState 1 байт, BlueName NAME_SIZE байт UTF-8, BlueAdr MAC_SIZE байт (по порядку
    /// записи "AA:BB:CC:DD:EE:FF"), BluePin PIN_SIZE байт ASCII; строки дополняются нулями, более
    /// длинные обрезаются.
    /// </summary>
    public class DeviceBlockBluetooth : DeviceBlockBase
    {
        public const Int32 NAME_SIZE = 16;
        public const Int32 MAC_SIZE = 6;
        public const Int32 PIN_SIZE = 4;
        /// <summary>
        /// 1 + 16 + 6 + 4 gives 27 bytes, which is both the length OnRead produces and the length
        /// OnWrite consumes.
        /// </summary>
        public const Int32 TOTAL_SIZE = 1 + NAME_SIZE + MAC_SIZE + PIN_SIZE;

        private Byte _blueState;
        private String _blueName;
        private BluetoothMac _blueAdr;
        private String _bluePin;

        public Byte BlueState
        {
            get { return _blueState; }
            set { _blueState = value; }
        }

        public String BlueName
        {
            get { return _blueName; }
            set { _blueName = value; }
        }

        public BluetoothMac BlueAdr
        {
            get { return _blueAdr; }
            set { _blueAdr = value; }
        }

        public String BluePin
        {
            get { return _bluePin; }
            set { _bluePin = value; }
        }

        /// <summary>
        /// Fills the strings and the MAC so OnRead works on a new block, because Encoding.GetBytes
        /// throws on a null string. The factory PIN is "0000", not "".
        /// </summary>
        public DeviceBlockBluetooth()
            : base(DeviceBlockBaseTyp.Bluetooth)
        {
            BlueName = "";
            BlueAdr = new BluetoothMac();
            BluePin = "";
        }

        protected override void OnFactory()
        {
            BlueState = 0;
            BlueName = "";
            BlueAdr = new BluetoothMac();
            BluePin = "0000";
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(BlueState);
            // The limit counts bytes, not characters, so 16 Latin letters fill the field but only
            // 8 Cyrillic letters, which take two UTF-8 bytes each.
            list.AddBufferLimited(Encoding.UTF8.GetBytes(BlueName), NAME_SIZE);
            list.AddBufferLimited(BlueAdr.Buffer, MAC_SIZE);
            list.AddBufferLimited(Encoding.ASCII.GetBytes(BluePin), PIN_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // The fields below must be read in exactly the order OnRead writes them, or every
            // later field shifts.
            ByteList list = new ByteList(new ByteList(buffer).GetBuffer(TOTAL_SIZE));
            BlueState = list.GetByte8();
            BlueName = BytesToString(Encoding.UTF8, list.GetBuffer(NAME_SIZE));
            BlueAdr = new BluetoothMac() { Buffer = list.GetBuffer(MAC_SIZE) };
            BluePin = BytesToString(Encoding.ASCII, list.GetBuffer(PIN_SIZE));
            return true;
        }

        private static String BytesToString(Encoding encoding, Byte[] bytes)
        {
            // The string stops at the first zero byte. For example, PIN bytes '1','2',0,0 give
            // index 2 and "12". A field with no zero, such as a full 16-byte name, is decoded
            // whole.
            int length = Array.IndexOf(bytes, (Byte)0);
            return encoding.GetString(bytes, 0, length < 0 ? bytes.Length : length);
        }
    }
}
