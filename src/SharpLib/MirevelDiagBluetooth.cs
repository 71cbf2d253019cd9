/*
 * Models the Bluetooth connection of one profile and packs it into 7 bytes: a DiagBtConnState
 * byte, then the connected device's 6-byte MAC. Buffer has no backing field. Each get runs Read to
 * serialize the current State and Adr, and each set runs Write to parse a received array into
 * them.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Состояние соединения Bluetooth по профилю
    /// </summary>
    public enum DiagBtConnState
    {
        [Description("Нет соединения")]
        BtClosed = 0,
        [Description("Соединение...")]
        BtConnecting = 1,
        [Description("Соединено")]
        BtOpen = 2
    }

    /// <summary>
    /// Соединение Bluetooth одного профиля: State (1) и адрес подключенного устройства Adr (6,
    /// MAC); TOTAL_SIZE = 7 байт
    /// </summary>
    public class MirevelDiagBluetooth
    {
        public const int MAC_SIZE = 6;
        public const int TOTAL_SIZE = 1 + MAC_SIZE;

        private DiagBtConnState _state;
        private BluetoothMac _adr;

        public DiagBtConnState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public BluetoothMac Adr
        {
            get { return _adr; }
            set { _adr = value; }
        }

        public byte[] Buffer
        {
            // Every get builds a new array from the current properties, so reading Buffer twice
            // costs two serializations.
            get { return Read(); }
            set { Write(value); }
        }

        public MirevelDiagBluetooth()
        {
            // Adr starts as a new BluetoothMac so Read can take Adr.Buffer before any answer has
            // been parsed.
            Adr = new BluetoothMac();
        }

        private byte[] Read()
        {
            ByteList list = new ByteList();
            list.AddByte8((byte)State);
            list.AddBufferLimited(Adr.Buffer, MAC_SIZE);
            return list.Buffer;
        }

        private void Write(byte[] buffer)
        {
            ByteList list = new ByteList(buffer);
            // The state byte is cast without a range check. Bytes other than 0, 1 and 2 become
            // unnamed DiagBtConnState values.
            State = (DiagBtConnState)list.GetByte8();
            Adr.Buffer = list.GetBuffer(MAC_SIZE);
        }
    }
}
