/*
 * Keeps one device's configuration as typed block objects, each reachable through its own Block*
 * property and also gathered in the Blocks list. GetBlockTyps maps a device type to the block
 * codes that device owns, taken from one of the fixed arrays plus extras for Mirag DT models.
 * CheckBlocksAfterDeserialize walks every DeviceBlockBaseTyp value and uses reflection to find the
 * property named Block plus that value's name. It rebuilds Blocks from those properties, creates
 * missing blocks of the type's set with factory values, and stamps each block with the device
 * type. The Block* setters pass through ReplaceBlock so that swapping or clearing a block already
 * in Blocks keeps the list and the fields in step.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace SharpLib
{
    /// <summary>
    /// Конфигурация устройства: блоки конфигурации, которые читаются из устройства,
    /// правятся на вкладках и записываются обратно. Хранится в XML-файле устройства.
    ///
    /// У каждого типа блока свое свойство Block&lt;имя значения DeviceBlockBaseTyp&gt;; null -
    /// у устройства нет такого блока. Blocks - те же блоки списком в порядке кодов блоков
    /// (DeviceBlockBaseTyp), в этом порядке блоки читаются и записываются. Замена блока через
    /// свойство заменяет его и в Blocks. XmlSerializer создает блоки заново через свойства,
    /// поэтому после загрузки Blocks строится заново в CheckBlocksAfterDeserialize.
    /// </summary>
    public class MirevelDeviceConfig
    {
        // Блоки по семействам устройств (порядок в списке Blocks задает DeviceBlockBaseTyp)

        // Терминалы Mirag DT: основные параметры, интерфейсы, телеметрия и калибровка второго поколения
        private static readonly DeviceBlockBaseTyp[] BLOCKS_DT =
        {
            DeviceBlockBaseTyp.Version, DeviceBlockBaseTyp.Log, DeviceBlockBaseTyp.Sti, DeviceBlockBaseTyp.Shls,
            DeviceBlockBaseTyp.Outputs, DeviceBlockBaseTyp.Rcd, DeviceBlockBaseTyp.Ins, DeviceBlockBaseTyp.Mi,
            DeviceBlockBaseTyp.Keys, DeviceBlockBaseTyp.Dallas, DeviceBlockBaseTyp.Tamper, DeviceBlockBaseTyp.Dns,
            DeviceBlockBaseTyp.Sms, DeviceBlockBaseTyp.Egts, DeviceBlockBaseTyp.SibTactic, DeviceBlockBaseTyp.SibTelem2,
            DeviceBlockBaseTyp.SibTelem2Channels, DeviceBlockBaseTyp.SibTelemEvents, DeviceBlockBaseTyp.SibLls,
            DeviceBlockBaseTyp.SibTrack2,
            DeviceBlockBaseTyp.SibCalib2_0, DeviceBlockBaseTyp.SibCalib2_1, DeviceBlockBaseTyp.SibCalib2_2,
            DeviceBlockBaseTyp.SibCalib2_3, DeviceBlockBaseTyp.SibCalib2_4, DeviceBlockBaseTyp.SibCalib2_5,
            DeviceBlockBaseTyp.SibCalib2_6, DeviceBlockBaseTyp.SibCalib2_7, DeviceBlockBaseTyp.SibCalib2_8,
            DeviceBlockBaseTyp.SibCalib2_9,
            DeviceBlockBaseTyp.Can, DeviceBlockBaseTyp.Canlog
        };

        // Терминал Сибирь: тактика, ключи, телеметрия, трекер, калибровка первого поколения
        private static readonly DeviceBlockBaseTyp[] BLOCKS_SIBIR =
        {
            DeviceBlockBaseTyp.Version, DeviceBlockBaseTyp.KeysMars, DeviceBlockBaseTyp.SibTactic,
            DeviceBlockBaseTyp.SibTelem, DeviceBlockBaseTyp.SibTrack,
            DeviceBlockBaseTyp.SibCalib_0_0, DeviceBlockBaseTyp.SibCalib_0_1, DeviceBlockBaseTyp.SibCalib_0_2, DeviceBlockBaseTyp.SibCalib_0_3,
            DeviceBlockBaseTyp.SibCalib_1_0, DeviceBlockBaseTyp.SibCalib_1_1, DeviceBlockBaseTyp.SibCalib_1_2, DeviceBlockBaseTyp.SibCalib_1_3,
            DeviceBlockBaseTyp.SibCalib_2_0, DeviceBlockBaseTyp.SibCalib_2_1, DeviceBlockBaseTyp.SibCalib_2_2, DeviceBlockBaseTyp.SibCalib_2_3,
            DeviceBlockBaseTyp.SibCalib_3_0, DeviceBlockBaseTyp.SibCalib_3_1, DeviceBlockBaseTyp.SibCalib_3_2, DeviceBlockBaseTyp.SibCalib_3_3,
            DeviceBlockBaseTyp.SibCalib_4_0, DeviceBlockBaseTyp.SibCalib_4_1, DeviceBlockBaseTyp.SibCalib_4_2, DeviceBlockBaseTyp.SibCalib_4_3
        };

        // Модуль связи в слоте терминала Сибирь: сообщения (оповещения) модуля
        private static readonly DeviceBlockBaseTyp[] BLOCKS_SIBIR_MODULE =
        {
            DeviceBlockBaseTyp.Version, DeviceBlockBaseTyp.MiMars
        };

        // Контроллеры (Mirag, STEMAX): основные параметры, шлейфы, выходы, пульт, ключи, шина RS-485
        private static readonly DeviceBlockBaseTyp[] BLOCKS_PANEL =
        {
            DeviceBlockBaseTyp.Version, DeviceBlockBaseTyp.Log, DeviceBlockBaseTyp.Sti, DeviceBlockBaseTyp.Shls,
            DeviceBlockBaseTyp.Outputs, DeviceBlockBaseTyp.Rcd, DeviceBlockBaseTyp.Mi, DeviceBlockBaseTyp.Keys,
            DeviceBlockBaseTyp.Tamper, DeviceBlockBaseTyp.Rs485, DeviceBlockBaseTyp.Dns, DeviceBlockBaseTyp.Sms
        };

        // СКП на шине RS-485: свои шлейфы, выходы, пульт и ключи (у мастера раздела)
        private static readonly DeviceBlockBaseTyp[] BLOCKS_SKP =
        {
            DeviceBlockBaseTyp.Version, DeviceBlockBaseTyp.Shls, DeviceBlockBaseTyp.Outputs, DeviceBlockBaseTyp.Rcd,
            DeviceBlockBaseTyp.Keys, DeviceBlockBaseTyp.Tamper, DeviceBlockBaseTyp.Rs485
        };

        // Радиоприемники на шине RS-485: радиошлейфы
        private static readonly DeviceBlockBaseTyp[] BLOCKS_RADIO =
        {
            DeviceBlockBaseTyp.Version, DeviceBlockBaseTyp.Shls, DeviceBlockBaseTyp.Rs485
        };

        // Прочие приборы на шине RS-485 (клавиатура, СМКУ, источник питания)
        private static readonly DeviceBlockBaseTyp[] BLOCKS_BUS =
        {
            DeviceBlockBaseTyp.Version, DeviceBlockBaseTyp.Rs485
        };

        /// <summary>
        /// Fallback set for types that no case names and that
        /// MirevelDeviceModelConst.GetAloneDevices() does not return; such a configuration gets
        /// only the Version block.
        /// </summary>
        private static readonly DeviceBlockBaseTyp[] BLOCKS_UNKNOWN =
        {
            DeviceBlockBaseTyp.Version
        };

        /// <summary>
        /// Decides the block set in GetBlockTyps and is copied into each block's TypDevice by
        /// CheckBlocksAfterDeserialize.
        /// </summary>
        private MirevelDeviceTyp _typ;
        /// <summary>
        /// Filled from the Block* properties by CheckBlocksAfterDeserialize in enum value order,
        /// then patched in place by ReplaceBlock when a property is reassigned.
        /// </summary>
        private List<DeviceBlockBase> _blocks;
        /// <summary>
        /// Each field is reached by reflection only through its public property, so the property
        /// name, not the field name, must equal Block plus the DeviceBlockBaseTyp member name.
        /// </summary>
        private DeviceBlockVersion _blockVersion;
        private DeviceBlockLog _blockLog;
        private DeviceBlockSti _blockSti;
        private DeviceBlockShls _blockShls;
        private DeviceBlockOutputs _blockOutputs;
        private DeviceBlockRcd _blockRcd;
        private DeviceBlockIns _blockIns;
        private DeviceBlockMi _blockMi;
        private DeviceBlockMiMars _blockMiMars;
        private DeviceBlockKeys _blockKeys;
        private DeviceBlockKeysMars _blockKeysMars;
        private DeviceBlockDallas _blockDallas;
        private DeviceBlockTamper _blockTamper;
        private DeviceBlockRs485 _blockRs485;
        private DeviceBlockDns _blockDns;
        private DeviceBlockSms _blockSms;
        private DeviceBlockEgts _blockEgts;
        private DeviceBlockSibTactic _blockSibTactic;
        private DeviceBlockSibTelem _blockSibTelem;
        private DeviceBlockSibTelem2 _blockSibTelem2;
        private DeviceBlockSibTelem2Channels _blockSibTelem2Channels;
        private DeviceBlockSibTelemEvents _blockSibTelemEvents;
        private DeviceBlockSibLls _blockSibLls;
        private DeviceBlockSibTrack _blockSibTrack;
        private DeviceBlockSibTrack2 _blockSibTrack2;
        private DeviceBlockSibCalib_0_0 _blockSibCalib_0_0;
        private DeviceBlockSibCalib_0_1 _blockSibCalib_0_1;
        private DeviceBlockSibCalib_0_2 _blockSibCalib_0_2;
        private DeviceBlockSibCalib_0_3 _blockSibCalib_0_3;
        private DeviceBlockSibCalib_1_0 _blockSibCalib_1_0;
        private DeviceBlockSibCalib_1_1 _blockSibCalib_1_1;
        private DeviceBlockSibCalib_1_2 _blockSibCalib_1_2;
        private DeviceBlockSibCalib_1_3 _blockSibCalib_1_3;
        private DeviceBlockSibCalib_2_0 _blockSibCalib_2_0;
        private DeviceBlockSibCalib_2_1 _blockSibCalib_2_1;
        private DeviceBlockSibCalib_2_2 _blockSibCalib_2_2;
        private DeviceBlockSibCalib_2_3 _blockSibCalib_2_3;
        private DeviceBlockSibCalib_3_0 _blockSibCalib_3_0;
        private DeviceBlockSibCalib_3_1 _blockSibCalib_3_1;
        private DeviceBlockSibCalib_3_2 _blockSibCalib_3_2;
        private DeviceBlockSibCalib_3_3 _blockSibCalib_3_3;
        private DeviceBlockSibCalib_4_0 _blockSibCalib_4_0;
        private DeviceBlockSibCalib_4_1 _blockSibCalib_4_1;
        private DeviceBlockSibCalib_4_2 _blockSibCalib_4_2;
        private DeviceBlockSibCalib_4_3 _blockSibCalib_4_3;
        private DeviceBlockSibCalib2_0 _blockSibCalib2_0;
        private DeviceBlockSibCalib2_1 _blockSibCalib2_1;
        private DeviceBlockSibCalib2_2 _blockSibCalib2_2;
        private DeviceBlockSibCalib2_3 _blockSibCalib2_3;
        private DeviceBlockSibCalib2_4 _blockSibCalib2_4;
        private DeviceBlockSibCalib2_5 _blockSibCalib2_5;
        private DeviceBlockSibCalib2_6 _blockSibCalib2_6;
        private DeviceBlockSibCalib2_7 _blockSibCalib2_7;
        private DeviceBlockSibCalib2_8 _blockSibCalib2_8;
        private DeviceBlockSibCalib2_9 _blockSibCalib2_9;
        private DeviceBlockVoice _blockVoice;
        private DeviceBlockData _blockData;
        private DeviceBlockCan _blockCan;
        private DeviceBlockCanlog _blockCanlog;
        private DeviceBlockBluetooth _blockBluetooth;

        /// <summary>
        /// Setting the type has no side effects. Blocks and each block's TypDevice keep the old
        /// type until CheckBlocksAfterDeserialize runs, and that call only adds missing blocks, so
        /// blocks of the old type stay.
        /// </summary>
        public MirevelDeviceTyp Typ
        {
            get { return _typ; }
            set { _typ = value; }
        }

        /// <summary>
        /// Блоки устройства в порядке чтения и записи
        /// </summary>
        [XmlIgnore]
        public List<DeviceBlockBase> Blocks
        {
            // Returns the live list rather than a copy, so callers that add or remove entries
            // change this configuration's own list. XmlIgnore keeps the list out of the XML, where
            // blocks appear only through the Block* properties.
            get { return _blocks; }
        }

        public DeviceBlockVersion BlockVersion
        {
            get { return _blockVersion; }
            // Every Block* setter follows this pattern. ReplaceBlock gets the old field value
            // before the field is overwritten, and it returns its second argument unchanged, so
            // the cast back to the property type always succeeds.
            set { _blockVersion = (DeviceBlockVersion)ReplaceBlock(_blockVersion, value); }
        }

        public DeviceBlockLog BlockLog
        {
            get { return _blockLog; }
            // Assigning null removes the current Log block from Blocks. For a type whose set
            // includes Log, the next CheckBlocksAfterDeserialize creates a new one with factory
            // values.
            set { _blockLog = (DeviceBlockLog)ReplaceBlock(_blockLog, value); }
        }

        public DeviceBlockSti BlockSti
        {
            get { return _blockSti; }
            set { _blockSti = (DeviceBlockSti)ReplaceBlock(_blockSti, value); }
        }

        public DeviceBlockShls BlockShls
        {
            get { return _blockShls; }
            set { _blockShls = (DeviceBlockShls)ReplaceBlock(_blockShls, value); }
        }

        public DeviceBlockOutputs BlockOutputs
        {
            get { return _blockOutputs; }
            set { _blockOutputs = (DeviceBlockOutputs)ReplaceBlock(_blockOutputs, value); }
        }

        public DeviceBlockRcd BlockRcd
        {
            get { return _blockRcd; }
            set { _blockRcd = (DeviceBlockRcd)ReplaceBlock(_blockRcd, value); }
        }

        public DeviceBlockIns BlockIns
        {
            get { return _blockIns; }
            set { _blockIns = (DeviceBlockIns)ReplaceBlock(_blockIns, value); }
        }

        public DeviceBlockMi BlockMi
        {
            get { return _blockMi; }
            // Mi appears in BLOCKS_DT and BLOCKS_PANEL; the separate MiMars block belongs only to
            // BLOCKS_SIBIR_MODULE.
            set { _blockMi = (DeviceBlockMi)ReplaceBlock(_blockMi, value); }
        }

        public DeviceBlockMiMars BlockMiMars
        {
            get { return _blockMiMars; }
            set { _blockMiMars = (DeviceBlockMiMars)ReplaceBlock(_blockMiMars, value); }
        }

        public DeviceBlockKeys BlockKeys
        {
            get { return _blockKeys; }
            set { _blockKeys = (DeviceBlockKeys)ReplaceBlock(_blockKeys, value); }
        }

        public DeviceBlockKeysMars BlockKeysMars
        {
            get { return _blockKeysMars; }
            // KeysMars is only in BLOCKS_SIBIR, while Keys is in the DT, panel and SKP sets; the
            // two are independent blocks with independent fields.
            set { _blockKeysMars = (DeviceBlockKeysMars)ReplaceBlock(_blockKeysMars, value); }
        }

        public DeviceBlockDallas BlockDallas
        {
            get { return _blockDallas; }
            set { _blockDallas = (DeviceBlockDallas)ReplaceBlock(_blockDallas, value); }
        }

        public DeviceBlockTamper BlockTamper
        {
            get { return _blockTamper; }
            set { _blockTamper = (DeviceBlockTamper)ReplaceBlock(_blockTamper, value); }
        }

        public DeviceBlockRs485 BlockRs485
        {
            get { return _blockRs485; }
            // Rs485 is in the panel, SKP, radio and bus sets but not in BLOCKS_DT, so a DT
            // configuration gets this block only if one was loaded from the file.
            set { _blockRs485 = (DeviceBlockRs485)ReplaceBlock(_blockRs485, value); }
        }

        public DeviceBlockDns BlockDns
        {
            get { return _blockDns; }
            set { _blockDns = (DeviceBlockDns)ReplaceBlock(_blockDns, value); }
        }

        public DeviceBlockSms BlockSms
        {
            get { return _blockSms; }
            set { _blockSms = (DeviceBlockSms)ReplaceBlock(_blockSms, value); }
        }

        public DeviceBlockEgts BlockEgts
        {
            get { return _blockEgts; }
            set { _blockEgts = (DeviceBlockEgts)ReplaceBlock(_blockEgts, value); }
        }

        public DeviceBlockSibTactic BlockSibTactic
        {
            get { return _blockSibTactic; }
            set { _blockSibTactic = (DeviceBlockSibTactic)ReplaceBlock(_blockSibTactic, value); }
        }

        public DeviceBlockSibTelem BlockSibTelem
        {
            get { return _blockSibTelem; }
            // SibTelem and SibTrack belong to BLOCKS_SIBIR; their counterparts SibTelem2 and
            // SibTrack2 belong to BLOCKS_DT.
            set { _blockSibTelem = (DeviceBlockSibTelem)ReplaceBlock(_blockSibTelem, value); }
        }

        public DeviceBlockSibTelem2 BlockSibTelem2
        {
            get { return _blockSibTelem2; }
            set { _blockSibTelem2 = (DeviceBlockSibTelem2)ReplaceBlock(_blockSibTelem2, value); }
        }

        public DeviceBlockSibTelem2Channels BlockSibTelem2Channels
        {
            get { return _blockSibTelem2Channels; }
            set { _blockSibTelem2Channels = (DeviceBlockSibTelem2Channels)ReplaceBlock(_blockSibTelem2Channels, value); }
        }

        public DeviceBlockSibTelemEvents BlockSibTelemEvents
        {
            get { return _blockSibTelemEvents; }
            set { _blockSibTelemEvents = (DeviceBlockSibTelemEvents)ReplaceBlock(_blockSibTelemEvents, value); }
        }

        public DeviceBlockSibLls BlockSibLls
        {
            get { return _blockSibLls; }
            set { _blockSibLls = (DeviceBlockSibLls)ReplaceBlock(_blockSibLls, value); }
        }

        public DeviceBlockSibTrack BlockSibTrack
        {
            get { return _blockSibTrack; }
            set { _blockSibTrack = (DeviceBlockSibTrack)ReplaceBlock(_blockSibTrack, value); }
        }

        public DeviceBlockSibTrack2 BlockSibTrack2
        {
            get { return _blockSibTrack2; }
            set { _blockSibTrack2 = (DeviceBlockSibTrack2)ReplaceBlock(_blockSibTrack2, value); }
        }

        /// <summary>
        /// First of the twenty SibCalib_x_y blocks, x from 0 to 4 and y from 0 to 3; all of them
        /// appear only in BLOCKS_SIBIR.
        /// </summary>
        public DeviceBlockSibCalib_0_0 BlockSibCalib_0_0
        {
            get { return _blockSibCalib_0_0; }
            set { _blockSibCalib_0_0 = (DeviceBlockSibCalib_0_0)ReplaceBlock(_blockSibCalib_0_0, value); }
        }

        public DeviceBlockSibCalib_0_1 BlockSibCalib_0_1
        {
            get { return _blockSibCalib_0_1; }
            set { _blockSibCalib_0_1 = (DeviceBlockSibCalib_0_1)ReplaceBlock(_blockSibCalib_0_1, value); }
        }

        public DeviceBlockSibCalib_0_2 BlockSibCalib_0_2
        {
            get { return _blockSibCalib_0_2; }
            set { _blockSibCalib_0_2 = (DeviceBlockSibCalib_0_2)ReplaceBlock(_blockSibCalib_0_2, value); }
        }

        public DeviceBlockSibCalib_0_3 BlockSibCalib_0_3
        {
            get { return _blockSibCalib_0_3; }
            set { _blockSibCalib_0_3 = (DeviceBlockSibCalib_0_3)ReplaceBlock(_blockSibCalib_0_3, value); }
        }

        public DeviceBlockSibCalib_1_0 BlockSibCalib_1_0
        {
            get { return _blockSibCalib_1_0; }
            set { _blockSibCalib_1_0 = (DeviceBlockSibCalib_1_0)ReplaceBlock(_blockSibCalib_1_0, value); }
        }

        public DeviceBlockSibCalib_1_1 BlockSibCalib_1_1
        {
            get { return _blockSibCalib_1_1; }
            set { _blockSibCalib_1_1 = (DeviceBlockSibCalib_1_1)ReplaceBlock(_blockSibCalib_1_1, value); }
        }

        public DeviceBlockSibCalib_1_2 BlockSibCalib_1_2
        {
            get { return _blockSibCalib_1_2; }
            set { _blockSibCalib_1_2 = (DeviceBlockSibCalib_1_2)ReplaceBlock(_blockSibCalib_1_2, value); }
        }

        public DeviceBlockSibCalib_1_3 BlockSibCalib_1_3
        {
            get { return _blockSibCalib_1_3; }
            set { _blockSibCalib_1_3 = (DeviceBlockSibCalib_1_3)ReplaceBlock(_blockSibCalib_1_3, value); }
        }

        public DeviceBlockSibCalib_2_0 BlockSibCalib_2_0
        {
            get { return _blockSibCalib_2_0; }
            set { _blockSibCalib_2_0 = (DeviceBlockSibCalib_2_0)ReplaceBlock(_blockSibCalib_2_0, value); }
        }

        public DeviceBlockSibCalib_2_1 BlockSibCalib_2_1
        {
            get { return _blockSibCalib_2_1; }
            set { _blockSibCalib_2_1 = (DeviceBlockSibCalib_2_1)ReplaceBlock(_blockSibCalib_2_1, value); }
        }

        public DeviceBlockSibCalib_2_2 BlockSibCalib_2_2
        {
            get { return _blockSibCalib_2_2; }
            set { _blockSibCalib_2_2 = (DeviceBlockSibCalib_2_2)ReplaceBlock(_blockSibCalib_2_2, value); }
        }

        public DeviceBlockSibCalib_2_3 BlockSibCalib_2_3
        {
            get { return _blockSibCalib_2_3; }
            set { _blockSibCalib_2_3 = (DeviceBlockSibCalib_2_3)ReplaceBlock(_blockSibCalib_2_3, value); }
        }

        public DeviceBlockSibCalib_3_0 BlockSibCalib_3_0
        {
            get { return _blockSibCalib_3_0; }
            set { _blockSibCalib_3_0 = (DeviceBlockSibCalib_3_0)ReplaceBlock(_blockSibCalib_3_0, value); }
        }

        public DeviceBlockSibCalib_3_1 BlockSibCalib_3_1
        {
            get { return _blockSibCalib_3_1; }
            set { _blockSibCalib_3_1 = (DeviceBlockSibCalib_3_1)ReplaceBlock(_blockSibCalib_3_1, value); }
        }

        public DeviceBlockSibCalib_3_2 BlockSibCalib_3_2
        {
            get { return _blockSibCalib_3_2; }
            set { _blockSibCalib_3_2 = (DeviceBlockSibCalib_3_2)ReplaceBlock(_blockSibCalib_3_2, value); }
        }

        public DeviceBlockSibCalib_3_3 BlockSibCalib_3_3
        {
            get { return _blockSibCalib_3_3; }
            set { _blockSibCalib_3_3 = (DeviceBlockSibCalib_3_3)ReplaceBlock(_blockSibCalib_3_3, value); }
        }

        public DeviceBlockSibCalib_4_0 BlockSibCalib_4_0
        {
            get { return _blockSibCalib_4_0; }
            set { _blockSibCalib_4_0 = (DeviceBlockSibCalib_4_0)ReplaceBlock(_blockSibCalib_4_0, value); }
        }

        public DeviceBlockSibCalib_4_1 BlockSibCalib_4_1
        {
            get { return _blockSibCalib_4_1; }
            set { _blockSibCalib_4_1 = (DeviceBlockSibCalib_4_1)ReplaceBlock(_blockSibCalib_4_1, value); }
        }

        public DeviceBlockSibCalib_4_2 BlockSibCalib_4_2
        {
            get { return _blockSibCalib_4_2; }
            set { _blockSibCalib_4_2 = (DeviceBlockSibCalib_4_2)ReplaceBlock(_blockSibCalib_4_2, value); }
        }

        public DeviceBlockSibCalib_4_3 BlockSibCalib_4_3
        {
            get { return _blockSibCalib_4_3; }
            set { _blockSibCalib_4_3 = (DeviceBlockSibCalib_4_3)ReplaceBlock(_blockSibCalib_4_3, value); }
        }

        /// <summary>
        /// First of the ten SibCalib2_n blocks, n from 0 to 9; all of them appear only in
        /// BLOCKS_DT.
        /// </summary>
        public DeviceBlockSibCalib2_0 BlockSibCalib2_0
        {
            get { return _blockSibCalib2_0; }
            set { _blockSibCalib2_0 = (DeviceBlockSibCalib2_0)ReplaceBlock(_blockSibCalib2_0, value); }
        }

        public DeviceBlockSibCalib2_1 BlockSibCalib2_1
        {
            get { return _blockSibCalib2_1; }
            set { _blockSibCalib2_1 = (DeviceBlockSibCalib2_1)ReplaceBlock(_blockSibCalib2_1, value); }
        }

        public DeviceBlockSibCalib2_2 BlockSibCalib2_2
        {
            get { return _blockSibCalib2_2; }
            set { _blockSibCalib2_2 = (DeviceBlockSibCalib2_2)ReplaceBlock(_blockSibCalib2_2, value); }
        }

        public DeviceBlockSibCalib2_3 BlockSibCalib2_3
        {
            get { return _blockSibCalib2_3; }
            set { _blockSibCalib2_3 = (DeviceBlockSibCalib2_3)ReplaceBlock(_blockSibCalib2_3, value); }
        }

        public DeviceBlockSibCalib2_4 BlockSibCalib2_4
        {
            get { return _blockSibCalib2_4; }
            set { _blockSibCalib2_4 = (DeviceBlockSibCalib2_4)ReplaceBlock(_blockSibCalib2_4, value); }
        }

        public DeviceBlockSibCalib2_5 BlockSibCalib2_5
        {
            get { return _blockSibCalib2_5; }
            set { _blockSibCalib2_5 = (DeviceBlockSibCalib2_5)ReplaceBlock(_blockSibCalib2_5, value); }
        }

        public DeviceBlockSibCalib2_6 BlockSibCalib2_6
        {
            get { return _blockSibCalib2_6; }
            set { _blockSibCalib2_6 = (DeviceBlockSibCalib2_6)ReplaceBlock(_blockSibCalib2_6, value); }
        }

        public DeviceBlockSibCalib2_7 BlockSibCalib2_7
        {
            get { return _blockSibCalib2_7; }
            set { _blockSibCalib2_7 = (DeviceBlockSibCalib2_7)ReplaceBlock(_blockSibCalib2_7, value); }
        }

        public DeviceBlockSibCalib2_8 BlockSibCalib2_8
        {
            get { return _blockSibCalib2_8; }
            set { _blockSibCalib2_8 = (DeviceBlockSibCalib2_8)ReplaceBlock(_blockSibCalib2_8, value); }
        }

        public DeviceBlockSibCalib2_9 BlockSibCalib2_9
        {
            get { return _blockSibCalib2_9; }
            set { _blockSibCalib2_9 = (DeviceBlockSibCalib2_9)ReplaceBlock(_blockSibCalib2_9, value); }
        }

        /// <summary>
        /// Voice is in no fixed array; GetBlockTyps adds it only as an extra for Mirag_DT_02.
        /// </summary>
        public DeviceBlockVoice BlockVoice
        {
            get { return _blockVoice; }
            set { _blockVoice = (DeviceBlockVoice)ReplaceBlock(_blockVoice, value); }
        }

        /// <summary>
        /// Data is in no fixed array either; it reaches a block set only through the DT extras.
        /// </summary>
        public DeviceBlockData BlockData
        {
            get { return _blockData; }
            set { _blockData = (DeviceBlockData)ReplaceBlock(_blockData, value); }
        }

        /// <summary>
        /// Can and Canlog close BLOCKS_DT and belong to no other set.
        /// </summary>
        public DeviceBlockCan BlockCan
        {
            get { return _blockCan; }
            set { _blockCan = (DeviceBlockCan)ReplaceBlock(_blockCan, value); }
        }

        public DeviceBlockCanlog BlockCanlog
        {
            get { return _blockCanlog; }
            set { _blockCanlog = (DeviceBlockCanlog)ReplaceBlock(_blockCanlog, value); }
        }

        /// <summary>
        /// Bluetooth is added only as a DT extra, for every DT model except Mirag_DT_01.
        /// </summary>
        public DeviceBlockBluetooth BlockBluetooth
        {
            get { return _blockBluetooth; }
            set { _blockBluetooth = (DeviceBlockBluetooth)ReplaceBlock(_blockBluetooth, value); }
        }

        /// <summary>
        /// Для XmlSerializer
        /// </summary>
        public MirevelDeviceConfig()
        {
            // XmlSerializer uses this constructor and then sets Typ and the Block* properties.
            // Because every field is still null, those setters never add to Blocks, which stays
            // empty until CheckBlocksAfterDeserialize.
            _typ = MirevelDeviceTyp.Unknow;
            // Created here so that Blocks is never null and ReplaceBlock always has a list to
            // search.
            _blocks = new List<DeviceBlockBase>();
        }

        /// <summary>
        /// Новая конфигурация: блоки устройства типа typ с заводскими значениями
        /// </summary>
        public MirevelDeviceConfig(MirevelDeviceTyp typ)
            : this()
        {
            // Set before CheckBlocksAfterDeserialize because that method picks the block set from
            // _typ.
            _typ = typ;
            // All Block* fields are still null, so every block of the type's set is created with
            // factory values; the boolean result is not needed here.
            this.CheckBlocksAfterDeserialize();
        }

        /// <summary>
        /// Набор блоков устройства типа typ
        /// </summary>
        internal static List<DeviceBlockBaseTyp> GetBlockTyps(MirevelDeviceTyp typ)
        {
            // Version-only set unless a case below picks a family array.
            DeviceBlockBaseTyp[] blocks = BLOCKS_UNKNOWN;
            // Appended after the family array; only the Mirag DT branch fills it.
            List<DeviceBlockBaseTyp> extra = new List<DeviceBlockBaseTyp>();
            switch (typ)
            {
                // Worked example: for Mirag_DT_02 all three checks pass, giving Data, Voice and
                // Bluetooth, so 32 DT blocks plus 3 makes 35. Mirag_DT_01 adds only Data and
                // Mirag_DT_03 adds only Bluetooth, 33 codes each.
                case MirevelDeviceTyp.Mirag_DT_01:
                case MirevelDeviceTyp.Mirag_DT_02:
                case MirevelDeviceTyp.Mirag_DT_03:
                    blocks = BLOCKS_DT;
                    // Линия данных - у DT-01 и DT-02, голосовая связь - у DT-02, Bluetooth - у DT-02 и DT-03
                    if (typ != MirevelDeviceTyp.Mirag_DT_03)
                        extra.Add(DeviceBlockBaseTyp.Data);
                    if (typ == MirevelDeviceTyp.Mirag_DT_02)
                        extra.Add(DeviceBlockBaseTyp.Voice);
                    if (typ != MirevelDeviceTyp.Mirag_DT_01)
                        extra.Add(DeviceBlockBaseTyp.Bluetooth);
                    break;
                case MirevelDeviceTyp.Sibir_100:
                    blocks = BLOCKS_SIBIR;
                    break;
                case MirevelDeviceTyp.Sibir_Term_Wismo218:
                case MirevelDeviceTyp.Sibir_Term_WM6615:
                case MirevelDeviceTyp.Sibir_Term_TR800:
                case MirevelDeviceTyp.Sibir_Term_TM2:
                case MirevelDeviceTyp.Sibir_Term_SIM300:
                case MirevelDeviceTyp.Sibir_Term_Flying:
                    blocks = BLOCKS_SIBIR_MODULE;
                    break;
                case MirevelDeviceTyp.SKP_08_02:
                case MirevelDeviceTyp.SKP_08_03:
                case MirevelDeviceTyp.SKP_12_01:
                    blocks = BLOCKS_SKP;
                    break;
                case MirevelDeviceTyp.Mirag_TR_433L:
                case MirevelDeviceTyp.Stemax_TR_Pyronix:
                case MirevelDeviceTyp.Stemax_TR_Astra:
                case MirevelDeviceTyp.Stemax_RZE_Livi:
                    blocks = BLOCKS_RADIO;
                    break;
                case MirevelDeviceTyp.SMKU_02_Prof:
                case MirevelDeviceTyp.Mirag_KD_04:
                case MirevelDeviceTyp.Stemax_UPS122:
                    blocks = BLOCKS_BUS;
                    break;
                default:
                    // Any type without its own case gets the panel set if GetAloneDevices()
                    // returns it; otherwise it keeps BLOCKS_UNKNOWN.
                    if (MirevelDeviceModelConst.GetAloneDevices().Contains(typ))
                        blocks = BLOCKS_PANEL;
                    break;
            }
            // Copied into a new list so callers cannot change the shared static arrays. Extras
            // follow the family blocks here, but CheckBlocksAfterDeserialize only tests
            // membership, so this order does not set the order of Blocks.
            List<DeviceBlockBaseTyp> list = new List<DeviceBlockBaseTyp>(blocks);
            list.AddRange(extra);
            return list;
        }

        /// <summary>
        /// После загрузки из XML (и при создании): строит Blocks из свойств Block* в порядке кодов
        /// блоков, создает с заводскими значениями блоки, которые есть у типа устройства, но не
        /// были загружены, и задает всем блокам тип устройства. Блоки, загруженные из файла, но не
        /// входящие в набор типа, сохраняются. Возвращает true, если блоки добавлены.
        /// </summary>
        public bool CheckBlocksAfterDeserialize()
        {
            bool result = false;
            // Used only through Contains, to decide which missing blocks must be created.
            List<DeviceBlockBaseTyp> typs = GetBlockTyps(_typ);
            // A fresh list drops whatever Blocks held before, including entries left over from an
            // earlier type.
            _blocks = new List<DeviceBlockBase>();
            // Enum.GetValues returns the members sorted by numeric value, which gives Blocks its
            // order whatever the property declaration order or the XML element order.
            foreach (DeviceBlockBaseTyp blockTyp in Enum.GetValues(typeof(DeviceBlockBaseTyp)))
            {
                PropertyInfo property = GetBlockProperty(blockTyp);
                // Enum members with no matching Block* property are skipped silently, so renaming
                // a property or an enum member without the other drops that block from the
                // configuration.
                if (property == null)
                    continue;
                // Null here means the block was neither loaded from XML nor created before.
                DeviceBlockBase block = (DeviceBlockBase)property.GetValue(this, null);
                // Only blocks of the type's set are created; an absent block outside the set stays
                // null and is left out of Blocks.
                if (block == null && typs.Contains(blockTyp))
                {
                    // PropertyType names the concrete block class, which needs a public
                    // parameterless constructor for Activator.CreateInstance to succeed.
                    block = (DeviceBlockBase)Activator.CreateInstance(property.PropertyType);
                    // TypDevice is assigned before Factory() runs, so the device type is already
                    // on the block while its factory values are filled in.
                    block.TypDevice = _typ;
                    block.Factory();
                    // Goes through the property setter, where ReplaceBlock sees a null old block
                    // and leaves the list alone; the block joins Blocks in the branch below.
                    property.SetValue(this, block, null);
                    result = true;
                }
                // Covers both newly created blocks and blocks loaded from the file, including
                // loaded ones outside the type's set.
                if (block != null)
                {
                    // Overwrites whatever TypDevice a loaded block carried, so every block in
                    // Blocks matches _typ.
                    block.TypDevice = _typ;
                    _blocks.Add(block);
                }
            }
            // True only if at least one block was created; false means Blocks was built entirely
            // from blocks that already existed.
            return result;
        }

        // Свойство блока типа blockTyp: Block + имя значения; null - такого свойства нет
        private static PropertyInfo GetBlockProperty(DeviceBlockBaseTyp blockTyp)
        {
            // Reflection lookup of a public property by name: DeviceBlockBaseTyp.SibCalib2_3 gives
            // "BlockSibCalib2_3". A member without such a property yields null.
            return typeof(MirevelDeviceConfig).GetProperty("Block" + blockTyp.ToString());
        }

        // Замена блока в списке Blocks при присваивании свойства
        private DeviceBlockBase ReplaceBlock(DeviceBlockBase blockOld, DeviceBlockBase blockNew)
        {
            // A null old block skips the search and gives -1; an old block that is not in the
            // list, for example one set before CheckBlocksAfterDeserialize ran, also gives -1.
            int index = (blockOld == null) ? -1 : _blocks.IndexOf(blockOld);
            // When the old block is not found, the list is left unchanged and the new block is not
            // added; it joins Blocks at the next CheckBlocksAfterDeserialize.
            if (index >= 0)
            {
                // Replacing at the same index keeps the enum value order; removing on null keeps
                // Blocks free of blocks whose field has been cleared.
                if (blockNew != null)
                    _blocks[index] = blockNew;
                else
                    _blocks.RemoveAt(index);
            }
            // Returned unchanged so the calling setter can cast it and store it in its field.
            return blockNew;
        }
    }
}
