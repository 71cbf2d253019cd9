// Placeholders of the journal and firmware types (written in full elsewhere): only what
// WindowReadJournal.xaml.cs, writesbin.cs, MirevelDeviceModel.cs and MirevelDeviceManager.cs use.
using System.Collections.Generic;

namespace SharpLib
{
    public class JournalLogEvent
    {
    }

    public enum JournalBaseOperation
    {
        Read,
        Delete
    }

    public class JournalStatus
    {
        public double Progress;
        public string Message;

        public JournalStatus(double progress, string message)
        {
            Progress = progress;
            Message = message;
        }
    }

    public class Journal
    {
        public int JournalMaxEvents { get; set; }
        public MirevelDeviceConnect Device { get; set; }
        public int JournalBank { get; set; }
        public List<JournalLogEvent> List { get; set; }
        public string JournalError { get; set; }

        public Journal(int rs485Adr, ModuleThreadBase thread, MirevelDeviceTyp typ)
        {
        }

        public bool JournalWriterOpen() { return false; }
        public void JournalWriterClose() { }
        public bool JournalLoad() { return false; }
        public bool JournalClear() { return false; }
    }

    public enum SbinResult
    {
        Ok,
        ProcRevWrong,
        DeviceWrong,
        BaseWrong
    }

    public class SbinHeader
    {
        public int SoftSize { get; set; }
    }

    public class Sbin
    {
        public string Info { get; set; }
        public bool IsXmodem { get; set; }
        public int PacketNum { get; set; }
        public int PacketSize { get; set; }
        public SbinHeader Header { get; set; }
        public bool IsForceVerBaseChange { get; set; }

        public Sbin()
        {
        }

        public Sbin(int adrTarget, bool isSiberia)
        {
        }

        public bool DecodeFile(string path, byte blockStart) { return false; }
        public byte[] GetBlock() { return null; }
        public SbinResult DecodeBlock(byte[] packet) { return SbinResult.Ok; }
        public bool NextBlock() { return false; }
        public bool IsLastBlock() { return false; }
        public static string ResultToString(SbinResult result) { return ""; }
    }
}
