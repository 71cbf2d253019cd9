/*
 * Checks the byte form of diagnostic and service blocks: Read turns a block's fields into bytes
 * and Write parses bytes back, so values must survive into a fresh block and a hand-built panel
 * answer must land in the right fields. Service request blocks send a one-byte or empty request
 * and fill their target block from the answer, and short, empty or null buffers are refused
 * without marking anything read.
 */
using System.Linq;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    public class DiagBlocksTests
    {
        [Fact]
        public void DiagBlockValuesSurviveReadThenWriteIntoFreshBlock()
        {
            var modem = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem1);
            modem.Net = 1;
            modem.State = DiagModemState.Ready;
            modem.Task = DiagModemTask.Gprs;
            modem.Csq = 23;
            modem.Imei = "356938035643809";
            modem.Imsi1 = "250011234567890";
            modem.Imsi2 = "250029876543210";

            byte[] bytes = modem.Read();
            var fresh = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem1);
            // IsReadAtLeastOnce stays false until a Write succeeds; the checks after the write
            // show it turned true.
            Assert.False(fresh.IsReadAtLeastOnce);
            Assert.True(fresh.Write(bytes));

            Assert.Equal(MirevelDiagBlockModem.TOTAL_SIZE, bytes.Length);
            Assert.True(fresh.IsReadAtLeastOnce);
            Assert.Equal(1, fresh.Net);
            Assert.Equal(DiagModemState.Ready, fresh.State);
            Assert.Equal(DiagModemTask.Gprs, fresh.Task);
            Assert.Equal(23, fresh.Csq);
            Assert.Equal("356938035643809", fresh.Imei);
            Assert.Equal("250011234567890", fresh.Imsi1);
            Assert.Equal("250029876543210", fresh.Imsi2);

            // Bluetooth as the panel sends it: present, task, then per profile a state and a MAC.
            byte[] panel = new byte[] { 1, (byte)DiagBtTask.Connect,
                (byte)DiagBtConnState.BtOpen, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66,
                (byte)DiagBtConnState.BtClosed, 0, 0, 0, 0, 0, 0,
                (byte)DiagBtConnState.BtConnecting, 0xA1, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6 };
            // The 23 bytes hold three profiles of seven bytes after the first two; the first
            // profile's state lands in the HeadSet slot and the third's in SerialPort.
            var bt = new MirevelDiagBlockBluetooth();
            Assert.True(bt.Write(panel));
            Assert.Equal(1, bt.IsBtExist);
            Assert.Equal(DiagBtTask.Connect, bt.Task);
            Assert.Equal(DiagBtConnState.BtOpen, bt.Bt[(int)DiagBtProfile.HeadSet].State);
            Assert.Equal(DiagBtConnState.BtConnecting, bt.Bt[(int)DiagBtProfile.SerialPort].State);
            var btFresh = new MirevelDiagBlockBluetooth();
            Assert.True(btFresh.Write(bt.Read()));
            // Write then Read must give back the exact bytes, the closed profile's zero MAC
            // included.
            Assert.Equal(panel, btFresh.Read());

            var nav = new MirevelDiagBlockNavigate();
            // The negative longitude and height check that signed values keep their sign through
            // the bytes.
            nav.Lat.X = 55451234;
            nav.Lon.X = -373712345;
            nav.HeightOverTheSea = -12;
            nav.Speed = 61.5f;
            nav.Datetime.Seconds = 1700000000;
            var navFresh = new MirevelDiagBlockNavigate();
            Assert.True(navFresh.Write(nav.Read()));
            Assert.Equal(55451234, navFresh.Lat.X);
            Assert.Equal(-373712345, navFresh.Lon.X);
            Assert.Equal(-12, navFresh.HeightOverTheSea);
            Assert.Equal(61.5f, navFresh.Speed);
            Assert.Equal(1700000000u, navFresh.Datetime.Seconds);
        }

        [Fact]
        public void ServiceBlocksSendTheirRequestAndFillFromTheAnswer()
        {
            var shls = new MirevelDiagBlockShls();
            MirevelServiceBlockBase request = new MirevelServiceBlockGetShlsDiag(shls);
            // The request is one byte, the type of the diag block asked for; the answer carries
            // one state per loop (SHLS_COUNT), and writing it into the request fills the wrapped
            // block and marks it read.
            Assert.Equal(new byte[] { (byte)MirevelDiagBlockTyp.Shls }, request.Read());

            byte[] answer = new byte[MirevelDiagBlockShls.SHLS_COUNT];
            answer[3] = 2;
            Assert.True(request.Write(answer));
            Assert.True(shls.IsReadAtLeastOnce);
            Assert.Equal(2, shls.ShlState[3]);

            var tm = new MirevelServiceBlockGetTm2();
            // This request has no bytes; its 8-byte answer becomes the key buffer unchanged.
            Assert.Empty(tm.Read());
            Assert.True(tm.Write(new byte[] { 0x01, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6, 0x07, 0x9A }));
            Assert.Equal(new byte[] { 0x01, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6, 0x07, 0x9A }, tm.Key.Buffer);
        }

        [Fact]
        public void ShortBufferIsRefusedAndChangesNothing()
        {
            var modem = new MirevelDiagBlockModem(MirevelDiagBlockTyp.Modem1);
            // One byte short and filled with 7s, so any partial decode would leave a nonzero field
            // behind.
            byte[] shortAnswer = Enumerable.Repeat((byte)7, MirevelDiagBlockModem.TOTAL_SIZE - 1).ToArray();

            Assert.False(modem.Write(shortAnswer));
            Assert.False(modem.Write(null));
            Assert.False(modem.IsReadAtLeastOnce);
            Assert.Equal(0, modem.Csq);

            var tamper = new MirevelDiagBlockTamper();
            Assert.False(new MirevelServiceBlockGetTamperDiag(tamper).Write(new byte[0]));
            Assert.False(tamper.IsReadAtLeastOnce);
            // Seven bytes are refused where the 8-byte answer above was taken.
            Assert.False(new MirevelServiceBlockGetTm2().Write(new byte[7]));
        }
    }
}
