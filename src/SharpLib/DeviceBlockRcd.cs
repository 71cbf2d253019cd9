/*
 * Converts the keypad security parameters between properties and the device byte layout. OnRead
 * packs identification, interaction mode, delay and service code in that fixed order, and OnWrite
 * unpacks the same order. OnFactory restores defaults. The properties are the only shared state,
 * so any change to field order or size must be made in both OnRead and OnWrite.
 */
using System;

namespace SharpLib
{
    /// <summary>
    /// Блок пультов (параметры охраны). Раскладка (TOTAL_SIZE байт): идентификация (1), режим
    /// взаимодействия со штатной сигнализацией (1), время задержки на постановку/снятие (2),
    /// сервисный код клавиатуры (SERVICE_CODE_SIZE).
    /// </summary>
    public class DeviceBlockRcd : DeviceBlockBase
    {
        public const int SERVICE_CODE_SIZE = 8;
        /// <summary>
        /// 1 + 1 + 2 + 8 = 12 bytes, the shortest buffer OnWrite accepts.
        /// </summary>
        public const int TOTAL_SIZE = 1 + 1 + 2 + SERVICE_CODE_SIZE;

        private IdentTyp _ident;
        private byte _slaveMode;
        private ushort _timeOn;
        private string _serviceCode;

        /// <summary>
        /// Способ идентификации пользователя
        /// </summary>
        public IdentTyp Ident
        {
            get { return _ident; }
            set { _ident = value; }
        }

        /// <summary>
        /// Значение SibirMasterTactic2: 0 - независимый, 1 - совместный
        /// </summary>
        public byte SlaveMode
        {
            get { return _slaveMode; }
            set { _slaveMode = value; }
        }

        /// <summary>
        /// Время задержки на постановку/снятие, с
        /// </summary>
        public ushort TimeOn
        {
            get { return _timeOn; }
            set { _timeOn = value; }
        }

        /// <summary>
        /// Сервисный код клавиатуры; "" - не задан
        /// </summary>
        public string ServiceCode
        {
            get { return _serviceCode; }
            set { _serviceCode = value; }
        }

        public DeviceBlockRcd()
            : base(DeviceBlockBaseTyp.Rcd)
        {
            // Only the service code gets a value here; the other fields keep their type defaults
            // until OnFactory or OnWrite sets them.
            _serviceCode = "";
        }

        protected override void OnFactory()
        {
            Ident = IdentTyp.Touch;
            SlaveMode = (byte)SibirMasterTactic2.Independent;
            TimeOn = 0;
            ServiceCode = "";
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8((byte)Ident);
            list.AddByte8(SlaveMode);
            // The delay is stored low byte first. For example, 300 s (0x012C) is written as 0x2C,
            // 0x01.
            list.AddByte16(TimeOn, Endianess.Little);
            DeviceBlockText.AddString(list, ServiceCode, SERVICE_CODE_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // The length is checked before parsing, so a short buffer returns false and leaves
            // every property unchanged. Bytes after the first 12 are ignored.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            Ident = (IdentTyp)list.GetByte8();
            SlaveMode = list.GetByte8();
            TimeOn = list.GetByte16(Endianess.Little);
            ServiceCode = DeviceBlockText.GetString(list, SERVICE_CODE_SIZE);
            return true;
        }
    }
}
