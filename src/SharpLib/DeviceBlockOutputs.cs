using System;

namespace SharpLib
{
    /// <summary>
    /// Блок выходов: OUTPUTS_COUNT записей DeviceBlockOutput по DeviceBlockOutput.TOTAL_SIZE байт
    /// подряд, в порядке номеров выходов.
    /// </summary>
    public class DeviceBlockOutputs : DeviceBlockBase
    {
        /// <summary>
        /// Число выходов (вкладка тактики и монитор показывают два выхода)
        /// </summary>
        public const int OUTPUTS_COUNT = 2;
        public const int TOTAL_SIZE = OUTPUTS_COUNT * DeviceBlockOutput.TOTAL_SIZE;

        private DeviceBlockOutput[] _outputs;

        public DeviceBlockOutput[] Outputs
        {
            get { return _outputs; }
            set { _outputs = value; }
        }

        public DeviceBlockOutputs()
            : base(DeviceBlockBaseTyp.Outputs)
        {
            Outputs = new DeviceBlockOutput[OUTPUTS_COUNT];
            for (int i = 0; i < Outputs.Length; i++)
            {
                Outputs[i] = new DeviceBlockOutput();
                Outputs[i].Index = i;
            }
        }

        protected override void OnFactory()
        {
            for (int i = 0; i < Outputs.Length; i++)
                Outputs[i].Factory();
        }

        protected override Byte[] OnRead()
        {
            ByteList list = new ByteList();
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                list.AddBufferLimited(Outputs[i].Buffer, DeviceBlockOutput.TOTAL_SIZE);
            return list.Buffer;
        }

        protected override Boolean OnWrite(Byte[] buffer)
        {
            // Длина проверяется до разбора, чтобы короткий буфер не менял часть выходов
            if (buffer.Length < TOTAL_SIZE)
                return false;
            ByteList list = new ByteList(buffer);
            for (int i = 0; i < OUTPUTS_COUNT; i++)
                Outputs[i].Buffer = list.GetBuffer(DeviceBlockOutput.TOTAL_SIZE);
            return true;
        }
    }
}
