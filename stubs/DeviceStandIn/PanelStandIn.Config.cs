// Configuration blocks of the panel stand-in: a block written to it (or given by the host) is
// answered as it is; the version block is made from the panel's state (the type at the address,
// serial number, firmware version); any other block of the type at the address that nobody has
// written answers the factory bytes of the configurator's own block (MirevelDeviceConfig of that
// type, at the panel's firmware version). A factory reset or a firmware of another base version
// drops what was written, so the factory bytes answer again.
using System.IO;
using SharpLib;

namespace DeviceStandIn
{
    public partial class PanelStandIn
    {
        /// <summary>
        /// Bytes of the block typ of the module at addr (null - no such block)
        /// </summary>
        private byte[] BlockBytes(int addr, int typ)
        {
            if (typ == (int)DeviceBlockBaseTyp.Version)
            {
                DeviceBlockVersion version = new DeviceBlockVersion();
                version.DeviceTyp = ModuleTyp(addr);
                version.Hi = _verHi;
                version.Lo = _verLo;
                version.Lit = _verLit;
                version.Base = (byte)_verBase;
                version.HwRev = _hwRev;
                version.SwRev = _swRev;
                version.Serial = _serial;
                return version.Read();
            }
            if (_blocks.TryGetValue((addr, typ), out byte[] bytes))
                return bytes;
            DeviceBlockBase block = FactoryConfig(ModuleTyp(addr)).Blocks.Find(b => (int)b.Typ == typ);
            if (block == null)
                return null;
            block.SetVerDevice(_verHi, _verLo, _verLit, _hwRev, _swRev);
            return block.Read();
        }

        /// <summary>
        /// Type of the module at addr; an empty slot of a Sibir terminal is the terminal's own
        /// </summary>
        private MirevelDeviceTyp ModuleTyp(int addr)
        {
            return _modules.TryGetValue(addr, out MirevelDeviceTyp typ) ? typ : _typ;
        }

        /// <summary>
        /// The configuration the configurator makes for a new device of type typ. The outputs
        /// block's Factory (DeviceBlockOutput.Factory) names a WPF type, which .NET 10 cannot load;
        /// that block is then taken as its constructor makes it: CommonBlockOutput's constructor
        /// sets the values Factory sets, so its bytes are the same.
        /// </summary>
        private static MirevelDeviceConfig FactoryConfig(MirevelDeviceTyp typ)
        {
            try
            {
                return new MirevelDeviceConfig(typ);
            }
            catch (FileNotFoundException)
            {
                MirevelDeviceConfig config = new MirevelDeviceConfig();
                config.Typ = typ;
                config.BlockOutputs = new DeviceBlockOutputs();
                config.CheckBlocksAfterDeserialize();
                return config;
            }
        }
    }
}
