/*
 * Holds one instance of each diagnostic block for a single device, plus the temperatures from the
 * telemetry expansion module. The constructor decides from the device type which blocks exist, and
 * afterwards the instances are only exposed through the properties. Each block fills itself from
 * received bytes through MirevelDiagBlockBase.Write and marks itself valid with IsReadAtLeastOnce.
 * BlockModem2 and BlockRielta2..BlockRielta4 stay null for some types, so callers must check them
 * for null. TelemExDiag is not a block: it starts as an empty array, a read replaces it, and the
 * separate flag TelemExDiagIsReadAtLeastOnce records whether that has happened.
 */
namespace SharpLib
{
    /// <summary>
    /// Диагностика устройства: блоки состояния, которые читаются из устройства по запросу
    /// (вкладка мониторинга, окно обмена, поиск ключей ТМ). Не сохраняется.
    /// </summary>
    public class MirevelDeviceDiag
    {
        /// <summary>
        /// The constructor creates this for every device type, so it is never null after
        /// construction.
        /// </summary>
        private MirevelDiagBlockModem _blockModem1;
        /// <summary>
        /// Stays null unless the type is Mirag_M8_10, the only type for which the constructor
        /// creates it.
        /// </summary>
        private MirevelDiagBlockModem _blockModem2;
        private MirevelDiagBlockBalance _blockBalance;
        private MirevelDiagBlockStiSrv _blockStiSrv;
        private MirevelDiagBlockNavigate _blockNavigate;
        private MirevelDiagBlockRcd _blockRcd;
        private MirevelDiagBlockTamper _blockTamper;
        private MirevelDiagBlockShls _blockShls;
        private MirevelDiagBlockOutputs _blockOutputs;
        private MirevelDiagBlockIns _blockIns;
        private MirevelDiagBlockPower _blockPower;
        private MirevelDiagBlockTemp _blockTemp;
        private MirevelDiagBlockExDs18 _blockExDs18;
        private MirevelDiagBlockLls _blockLls;
        private MirevelDiagBlockBluetooth _blockDiagBluetooth;
        private MirevelDiagBlockCan _blockDiagCan;
        private MirevelDiagBlockCanlog _blockDiagCanlog;
        private MirevelDiagBlockTouch _blockTouch;
        /// <summary>
        /// For Mirag_TR_433L, Stemax_TR_Pyronix and Stemax_TR_Astra this single block is created
        /// with RIELTA_PARTS. For every other type it is created with 1, like the three blocks
        /// below.
        /// </summary>
        private MirevelDiagBlockRielta _blockRielta;
        /// <summary>
        /// These three fields stay null for the three receivers that use RIELTA_PARTS, because the
        /// constructor skips them in that branch.
        /// </summary>
        private MirevelDiagBlockRielta _blockRielta2;
        private MirevelDiagBlockRielta _blockRielta3;
        private MirevelDiagBlockRielta _blockRielta4;
        /// <summary>
        /// TelemExDiag is a plain array and has no IsReadAtLeastOnce of its own, so this flag
        /// stands in for it. It is false after construction, and nothing in this class sets it.
        /// </summary>
        private bool _telemExDiagIsReadAtLeastOnce;

        /// <summary>
        /// Температуры датчиков модуля расширения телеметрии, °C, в порядке, в котором их передает
        /// устройство. Поле, а не свойство: чтение передает его по ссылке и заменяет массив.
        /// </summary>
        public float[] TelemExDiag;

        public MirevelDiagBlockModem BlockModem1
        {
            get { return _blockModem1; }
            set { _blockModem1 = value; }
        }

        /// <summary>
        /// Второй модем; null у устройств с одним модемом
        /// </summary>
        public MirevelDiagBlockModem BlockModem2
        {
            get { return _blockModem2; }
            set { _blockModem2 = value; }
        }

        public MirevelDiagBlockBalance BlockBalance
        {
            get { return _blockBalance; }
            set { _blockBalance = value; }
        }

        public MirevelDiagBlockStiSrv BlockStiSrv
        {
            get { return _blockStiSrv; }
            set { _blockStiSrv = value; }
        }

        public MirevelDiagBlockNavigate BlockNavigate
        {
            get { return _blockNavigate; }
            set { _blockNavigate = value; }
        }

        public MirevelDiagBlockRcd BlockRcd
        {
            get { return _blockRcd; }
            set { _blockRcd = value; }
        }

        public MirevelDiagBlockTamper BlockTamper
        {
            get { return _blockTamper; }
            set { _blockTamper = value; }
        }

        public MirevelDiagBlockShls BlockShls
        {
            get { return _blockShls; }
            set { _blockShls = value; }
        }

        public MirevelDiagBlockOutputs BlockOutputs
        {
            get { return _blockOutputs; }
            set { _blockOutputs = value; }
        }

        public MirevelDiagBlockIns BlockIns
        {
            get { return _blockIns; }
            set { _blockIns = value; }
        }

        public MirevelDiagBlockPower BlockPower
        {
            get { return _blockPower; }
            set { _blockPower = value; }
        }

        public MirevelDiagBlockTemp BlockTemp
        {
            get { return _blockTemp; }
            set { _blockTemp = value; }
        }

        public MirevelDiagBlockExDs18 BlockExDs18
        {
            get { return _blockExDs18; }
            set { _blockExDs18 = value; }
        }

        public MirevelDiagBlockLls BlockLls
        {
            get { return _blockLls; }
            set { _blockLls = value; }
        }

        public MirevelDiagBlockBluetooth BlockDiagBluetooth
        {
            get { return _blockDiagBluetooth; }
            set { _blockDiagBluetooth = value; }
        }

        public MirevelDiagBlockCan BlockDiagCan
        {
            get { return _blockDiagCan; }
            set { _blockDiagCan = value; }
        }

        public MirevelDiagBlockCanlog BlockDiagCanlog
        {
            get { return _blockDiagCanlog; }
            set { _blockDiagCanlog = value; }
        }

        public MirevelDiagBlockTouch BlockTouch
        {
            get { return _blockTouch; }
            set { _blockTouch = value; }
        }

        /// <summary>
        /// Радиодатчики; у приемников, читающих датчики по частям, - все датчики одним блоком
        /// </summary>
        public MirevelDiagBlockRielta BlockRielta
        {
            get { return _blockRielta; }
            set { _blockRielta = value; }
        }

        /// <summary>
        /// Следующие блоки радиодатчиков; null у приемников, читающих датчики по частям
        /// </summary>
        public MirevelDiagBlockRielta BlockRielta2
        {
            get { return _blockRielta2; }
            set { _blockRielta2 = value; }
        }

        public MirevelDiagBlockRielta BlockRielta3
        {
            get { return _blockRielta3; }
            set { _blockRielta3 = value; }
        }

        public MirevelDiagBlockRielta BlockRielta4
        {
            get { return _blockRielta4; }
            set { _blockRielta4 = value; }
        }

        public bool TelemExDiagIsReadAtLeastOnce
        {
            get { return _telemExDiagIsReadAtLeastOnce; }
            set { _telemExDiagIsReadAtLeastOnce = value; }
        }

        /// <summary>
        /// The type only chooses whether the second modem exists and how the radio-sensor blocks
        /// are split. The blocks from Balance to Touch are created the same way for every type.
        /// </summary>
        public MirevelDeviceDiag(MirevelDeviceTyp typ)
        {
            // Modem1 gets block code Modem1 and Modem2 gets Modem2, so the two instances of one
            // class are requested and parsed as separate blocks.
            BlockModem1 = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem1);
            // Второй модем опрашивается только у M8-10.
            if (typ == MirevelDeviceTyp.Mirag_M8_10)
                BlockModem2 = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem2);
            // These blocks are created for every type. Whether a block holds data is shown only by
            // its IsReadAtLeastOnce, which a successful Write sets.
            BlockBalance = new MirevelDiagBlockBalance();
            BlockStiSrv = new MirevelDiagBlockStiSrv();
            BlockNavigate = new MirevelDiagBlockNavigate();
            BlockRcd = new MirevelDiagBlockRcd();
            BlockTamper = new MirevelDiagBlockTamper();
            BlockShls = new MirevelDiagBlockShls();
            BlockOutputs = new MirevelDiagBlockOutputs();
            BlockIns = new MirevelDiagBlockIns();
            BlockPower = new MirevelDiagBlockPower();
            BlockTemp = new MirevelDiagBlockTemp();
            BlockExDs18 = new MirevelDiagBlockExDs18();
            BlockLls = new MirevelDiagBlockLls();
            BlockDiagBluetooth = new MirevelDiagBlockBluetooth();
            BlockDiagCan = new MirevelDiagBlockCan();
            BlockDiagCanlog = new MirevelDiagBlockCanlog();
            BlockTouch = new MirevelDiagBlockTouch();
            // Эти приемники читают все радиодатчики одним блоком по частям, остальные - блоками
            // Rielta..Rielta4 целиком.
            if (typ == MirevelDeviceTyp.Mirag_TR_433L || typ == MirevelDeviceTyp.Stemax_TR_Pyronix || typ == MirevelDeviceTyp.Stemax_TR_Astra)
            {
                // Only this branch passes RIELTA_PARTS. Rielta2..Rielta4 are not created here, so
                // all radio sensors of these receivers go through BlockRielta.
                BlockRielta = new MirevelDiagBlockRielta(MirevelDiagBlockTyp.Rielta, MirevelDiagBlockRielta.RIELTA_PARTS);
            }
            else
            {
                // Each of the four blocks has its own block code, from Rielta to Rielta4, and is
                // created with 1, so each one is requested as a whole block of its own.
                BlockRielta = new MirevelDiagBlockRielta(MirevelDiagBlockTyp.Rielta, 1);
                BlockRielta2 = new MirevelDiagBlockRielta(MirevelDiagBlockTyp.Rielta2, 1);
                BlockRielta3 = new MirevelDiagBlockRielta(MirevelDiagBlockTyp.Rielta3, 1);
                BlockRielta4 = new MirevelDiagBlockRielta(MirevelDiagBlockTyp.Rielta4, 1);
            }
            // Empty rather than null, so code that checks Length or loops over the array works
            // before the first read. A read assigns a new array and does not fill this one.
            TelemExDiag = new float[0];
        }
    }
}
