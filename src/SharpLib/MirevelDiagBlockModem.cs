/*
 * Describes one modem's diagnostics. Two enums give the state and task codes, and the block class
 * packs four status bytes and three fixed-width ASCII identifiers into one byte array and reads
 * them back. OnRead and OnWrite walk the fields in the same order. OnWrite turns each identifier
 * field into a string cut at its first zero byte through ZeroEndedAscii.
 */
using System;
using System.ComponentModel;
using System.Text;

namespace SharpLib
{
    /// <summary>
    /// Состояние модема
    /// </summary>
    public enum DiagModemState
    {
        [Description("Выключен")]
        Off = 0,
        [Description("Включение")]
        PowerOn = 1,
        [Description("Инициализация")]
        Init = 2,
        [Description("Нет SIM-карты")]
        NoSim = 3,
        [Description("Регистрация в сети")]
        Registration = 4,
        [Description("Готов")]
        Ready = 5,
        [Description("Ошибка")]
        Error = 6
    }

    /// <summary>
    /// Задача, которую выполняет модем
    /// </summary>
    public enum DiagModemTask
    {
        [Description("Нет")]
        None = 0,
        [Description("Соединение GPRS")]
        Gprs = 1,
        [Description("Передача данных (CSD)")]
        Csd = 2,
        [Description("Передача SMS")]
        Sms = 3,
        [Description("Голосовой вызов")]
        Voice = 4,
        [Description("Запрос баланса")]
        Ussd = 5
    }

    /// <summary>
    /// Диагностика модема: активная сеть (SIM), состояние, задача, уровень сигнала, IMEI модема и
    /// IMSI обеих SIM-карт.
    /// Раскладка (TOTAL_SIZE = 52 байта): Net (1), State (1), Task (1), Csq (1), Imei (16),
    /// Imsi1 (16), Imsi2 (16); строки - ASCII, дополненные нулями.
    /// </summary>
    public class MirevelDiagBlockModem : MirevelDiagBlockBase
    {
        public const int IMEI_SIZE = 16;
        public const int IMSI_SIZE = 16;
        /// <summary>
        /// Four single-byte fields (Net, State, Task, Csq) plus 16 + 2 * 16 bytes of identifiers
        /// give 52.
        /// </summary>
        public const int TOTAL_SIZE = 4 + IMEI_SIZE + 2 * IMSI_SIZE;

        private byte _net;
        private DiagModemState _state;
        private DiagModemTask _task;
        private byte _csq;
        private string _imei;
        private string _imsi1;
        private string _imsi2;

        /// <summary>
        /// Активная сеть: 0 - основная (SIM 1), иначе резервная (SIM 2)
        /// </summary>
        public byte Net
        {
            get { return _net; }
            set { _net = value; }
        }

        public DiagModemState State
        {
            get { return _state; }
            set { _state = value; }
        }

        public DiagModemTask Task
        {
            get { return _task; }
            set { _task = value; }
        }

        /// <summary>
        /// Уровень сигнала (CSQ): 0 - нет сигнала, 1..31, 99 - нет регистрации
        /// </summary>
        public byte Csq
        {
            get { return _csq; }
            set { _csq = value; }
        }

        public string Imei
        {
            get { return _imei; }
            set { _imei = value; }
        }

        public string Imsi1
        {
            get { return _imsi1; }
            set { _imsi1 = value; }
        }

        public string Imsi2
        {
            get { return _imsi2; }
            set { _imsi2 = value; }
        }

        /// <param name="typ">Modem1 или Modem2 (второй модем)</param>
        public MirevelDiagBlockModem(MirevelDiagBlockTyp typ)
            : base(typ)
        {
            // Strings start empty rather than null, so a fresh block serializes three empty
            // identifier fields.
            _imei = "";
            _imsi1 = "";
            _imsi2 = "";
        }

        protected override byte[] OnRead()
        {
            ByteList list = new ByteList();
            list.AddByte8(Net);
            // Every member of both enums lies in 0..6, so the byte cast keeps its numeric value.
            list.AddByte8((byte)State);
            list.AddByte8((byte)Task);
            list.AddByte8(Csq);
            // A null identifier is encoded as an empty string, and each identifier is written
            // through AddBufferLimited with its own field width as the limit.
            list.AddBufferLimited(Encoding.ASCII.GetBytes(Imei ?? ""), IMEI_SIZE);
            list.AddBufferLimited(Encoding.ASCII.GetBytes(Imsi1 ?? ""), IMSI_SIZE);
            list.AddBufferLimited(Encoding.ASCII.GetBytes(Imsi2 ?? ""), IMSI_SIZE);
            return list.Buffer;
        }

        protected override bool OnWrite(byte[] buffer)
        {
            // Короткий буфер не меняет ни одного значения.
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            Net = list.GetByte8();
            // Casting an unknown byte to the enum does not fail in C#; a value such as 9 is stored
            // as an undefined DiagModemState.
            State = (DiagModemState)list.GetByte8();
            Task = (DiagModemTask)list.GetByte8();
            Csq = list.GetByte8();
            // Each identifier is read from its own 16-byte slice: IMEI from bytes 4..19, IMSI1
            // from 20..35, IMSI2 from 36..51.
            Imei = ZeroEndedAscii(list.GetBuffer(IMEI_SIZE));
            Imsi1 = ZeroEndedAscii(list.GetBuffer(IMSI_SIZE));
            Imsi2 = ZeroEndedAscii(list.GetBuffer(IMSI_SIZE));
            return true;
        }

        /// <summary>
        /// Текст до первого нулевого байта
        /// </summary>
        private static string ZeroEndedAscii(byte[] buffer)
        {
            // Example: bytes '3','5','0' followed by zeros give len 3 and the string "350"; a
            // field with no zero byte is decoded over its full length.
            int len = Array.IndexOf(buffer, (byte)0);
            if (len < 0)
                len = buffer.Length;
            return Encoding.ASCII.GetString(buffer, 0, len);
        }
    }
}
