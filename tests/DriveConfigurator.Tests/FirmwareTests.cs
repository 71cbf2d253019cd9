/*
 * Builds firmware images in memory, writes them to temporary .sbin or .sbinx files and checks how
 * Sbin parses them and cuts them into packets. Image lays out a 32-byte header, then the software
 * XOR-masked with a running state seeded from KEY, then a CRC32 of everything before it. Write
 * joins the images into one file. WriteAll drives Sbin's GetBlock, DecodeBlock and NextBlock cycle
 * through a MirevelDeviceConnect, which Connect opens to a PanelStandIn on a local TCP port. A
 * Sbin object is reused across files by calling DecodeFile again before each write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DeviceStandIn;
using SharpLib;
using Xunit;

namespace DriveConfigurator.Tests
{
    /// <summary>
    /// Firmware files made here (the format in src/SharpLib/Sbin.cs), parsed by Sbin and written
    /// packet by packet to the panel stand-in the way WindowWriteSbin's worker does it
    /// </summary>
    public class FirmwareTests
    {
        private const MirevelDeviceTyp TYP = MirevelDeviceTyp.Mirag_DT_03;
        private const uint SERIAL = 77;
        private const string PASS = "1357";
        /// <summary>
        /// Address of the first data packet; each later packet's address grows by the packet size,
        /// which the parsing test checks.
        /// </summary>
        private const uint IMAGE_ADDR = 0x08004000;
        private const uint KEY = 0x1234ABCD;

        /// <summary>One image of a firmware file, version 2.5.1</summary>
        private static byte[] Image(MirevelDeviceTyp typ, byte procRev, ushort verBase, byte flags, byte[] soft, uint imageCrc)
        {
            // Header fields in order: 4 magic bytes, 1, flags, device type (2 bytes), processor
            // revision, version 2.5.1, base version (2 bytes), software length, load address,
            // software CRC, KEY and two zero bytes, 32 bytes in all.
            ByteList list = new ByteList();
            list.AddBufferLimited(new byte[] { (byte)'S', (byte)'B', (byte)'I', (byte)'N' }, 4);
            list.AddByte8(1);
            list.AddByte8(flags);
            list.AddByte16((ushort)typ);
            list.AddByte8(procRev);
            list.AddByte8(2);
            list.AddByte8(5);
            list.AddByte8(1);
            list.AddByte16(verBase);
            list.AddByte32((uint)soft.Length);
            list.AddByte32(IMAGE_ADDR);
            list.AddByte32(imageCrc);
            list.AddByte32(KEY);
            list.AddByte16(0);
            // Each software byte is XORed with bits 16..23 of a state advanced by a multiply-add
            // from KEY; the cast to byte keeps only those 8 bits of x >> 16.
            uint x = KEY;
            foreach (byte b in soft)
            {
                x = unchecked(x * 1103515245 + 12345);
                list.AddByte8((byte)(b ^ (x >> 16)));
            }
            // Buffer is taken before the trailing CRC is added, so the CRC covers the header and
            // the masked body but not itself.
            byte[] bytes = list.Buffer;
            list.AddByte32(Sbin.Crc32(bytes, 0, bytes.Length));
            return list.Buffer;
        }

        /// <summary>
        /// Uses the true CRC of the unmasked software; the other overload lets a test put a wrong
        /// one in the header.
        /// </summary>
        private static byte[] Image(MirevelDeviceTyp typ, byte procRev, ushort verBase, byte flags, byte[] soft)
        {
            return Image(typ, procRev, verBase, flags, soft, Sbin.Crc32(soft, 0, soft.Length));
        }

        private static byte[] Soft(int size)
        {
            byte[] soft = new byte[size];
            // Seeded by the size, so equal sizes give equal bytes; the .sbinx test below relies on
            // this, writing the same software twice.
            new Random(size).NextBytes(soft);
            return soft;
        }

        /// <summary>A .sbin file of one image, .sbinx of several</summary>
        private static string Write(params byte[][] images)
        {
            // A fresh GUID keeps files from separate tests apart; the extension is .sbinx only
            // when more than one image is joined.
            string path = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N") + (images.Length > 1 ? ".sbinx" : ".sbin"));
            List<byte> file = new List<byte>();
            foreach (byte[] image in images)
                file.AddRange(image);
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        /// <summary>
        /// The worker's loop: each packet to the panel until the last one is taken (Ok) or the
        /// panel refuses one (its result)
        /// </summary>
        private static SbinResult WriteAll(MirevelDeviceConnect device, Sbin sbin)
        {
            while (true)
            {
                // GetBlock returns the current packet and NextBlock moves on, so a refused packet
                // leaves the position on it.
                byte[] answer = device.WriteSbinPacket(0, sbin.GetBlock());
                // A null answer means the exchange itself failed, so the assert shows the
                // connection's last error instead of a result.
                Assert.True(answer != null, device.LastError.Message);
                SbinResult result = sbin.DecodeBlock(answer);
                if (result != SbinResult.Ok)
                    return result;
                // NextBlock returns false once the packet just accepted was the last, which ends
                // the write with Ok.
                if (sbin.NextBlock() == false)
                    return SbinResult.Ok;
            }
        }

        private static MirevelDeviceConnect Connect(int port)
        {
            MirevelDeviceConnect device = new MirevelDeviceConnect("127.0.0.1", port.ToString(), PASS, TYP, SERIAL);
            Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);
            return device;
        }

        [Fact]
        public void FileIsParsedIntoAddressedPacketsAndDamagedFileOrMissingImageRefused()
        {
            byte[] soft = Soft(600);
            // The second image has processor revision 3 and 100 bytes, so the test can tell which
            // image was decoded.
            string path = Write(Image(TYP, 0, 1, 0, soft), Image(TYP, 3, 1, 0, Soft(100)));

            Sbin sbin = new Sbin(0, false);
            Assert.True(sbin.DecodeFile(path, 0));
            Assert.Equal(600, sbin.Header.SoftSize);
            Assert.Contains(TYP.ToText(), sbin.Info);
            Assert.Contains("2.5.1", sbin.Info);

            // The header packet, then packets of 256, 256 and 88 bytes at their addresses
            List<byte[]> packets = new List<byte[]>();
            // The packet is taken before advancing, so the header packet is included and the loop
            // ends right after the last packet.
            do
                packets.Add(sbin.GetBlock());
            while (sbin.NextBlock());
            Assert.True(sbin.IsLastBlock());
            Assert.Equal(4, packets.Count);
            // The header packet starts with HEADER_PACKET_NUM instead of a data packet number.
            Assert.Equal(Sbin.HEADER_PACKET_NUM, new ByteList(packets[0]).GetByte16());
            List<byte> joined = new List<byte>();
            for (int i = 1; i < packets.Count; i++)
            {
                ByteList packet = new ByteList(packets[i]);
                Assert.Equal(i - 1, packet.GetByte16());
                // Packet i-1 sits at IMAGE_ADDR + (i-1)*256; for example the third data packet is
                // at 0x08004200.
                Assert.Equal(IMAGE_ADDR + (uint)(i - 1) * 256, packet.GetByte32());
                // After the 2-byte number and 4-byte address, all but the last 2 bytes are data;
                // 256+256+88 joined must equal the unmasked software.
                joined.AddRange(packet.GetBuffer(packets[i].Length - 8));
            }
            Assert.Equal(soft, joined.ToArray());

            // The second image of the .sbinx; there is no third
            Sbin siberia = new Sbin(0, true);
            Assert.True(siberia.DecodeFile(path, 1));
            Assert.Equal(100, siberia.Header.SoftSize);
            // With its second argument true the same file is cut into 512-byte packets instead of
            // 256.
            Assert.Equal(512, siberia.PacketSize);
            Assert.False(siberia.DecodeFile(path, 2));

            // A damaged byte, a missing file
            byte[] file = File.ReadAllBytes(path);
            // The header is 32 bytes, so byte 40 lies in the first image's masked body, and the
            // file CRC no longer matches.
            file[40] ^= 1;
            File.WriteAllBytes(path, file);
            Assert.False(new Sbin().DecodeFile(path, 0));
            File.Delete(path);
            Assert.False(new Sbin().DecodeFile(path, 0));

            // An image for the XMODEM loader: 128-byte blocks, the header block numbered 0xFF
            path = Write(Image(TYP, 0, 1, SbinHeader.FLAG_XMODEM, soft));
            Assert.True(sbin.DecodeFile(path, 0));
            Assert.True(sbin.IsXmodem);
            byte[] block = sbin.GetBlock();
            // SOH, block number, its complement, 128 data bytes and one trailing byte, as in
            // XMODEM.
            Assert.Equal(3 + 128 + 1, block.Length);
            Assert.Equal(new byte[] { Sbin.XMODEM_SOH, 0xFF, 0x00 }, new ByteList(block).GetBuffer(3));
            Assert.Equal(SbinResult.Ok, sbin.DecodeBlock(new byte[] { Sbin.XMODEM_ACK }));
            // A NAK from the loader maps to CrcWrong.
            Assert.Equal(SbinResult.CrcWrong, sbin.DecodeBlock(new byte[] { Sbin.XMODEM_NAK }));
            File.Delete(path);
        }

        [Fact]
        public void EveryPacketWrittenLeavesPanelWithWholeImageAndNewVersion()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                panel.SetVersion(1, 0, 0, 1, 1, 1);
                panel.SetBlock(0, DeviceBlockBaseTyp.Outputs2Remote, new byte[] { 1, 2 });
                MirevelDeviceConnect device = Connect(panel.StartTcp(0));
                byte[] soft = Soft(1000);
                string path = Write(Image(TYP, 0, 2, 0, soft));

                // Another base version is refused until the change is allowed (the window asks)
                Sbin sbin = new Sbin(0, false);
                Assert.True(sbin.DecodeFile(path, 0));
                // The image's base version 2 differs from the panel's, so the panel refuses it.
                Assert.Equal(SbinResult.BaseWrong, WriteAll(device, sbin));
                sbin.IsForceVerBaseChange = true;
                // DecodeFile is called again so the write restarts from the header packet with the
                // flag set.
                Assert.True(sbin.DecodeFile(path, 0));
                Assert.Equal(SbinResult.Ok, WriteAll(device, sbin));

                Assert.Equal(soft, panel.GetFirmware(0));
                // After the firmware is taken the panel no longer holds the block set before the
                // write.
                Assert.Null(panel.GetBlock(0, DeviceBlockBaseTyp.Outputs2Remote));
                device.Disconnect(false);
                Assert.True(device.Connect(TYP, SERIAL, null), device.LastError.Message);
                // Reconnecting reads the new version: 2.5.1 from the header and base version 2.
                Assert.Equal("2.5.1.2", device.Version.ToStringCompact());
                device.Disconnect(false);
                File.Delete(path);
            }
        }

        [Fact]
        public void PacketRefusedByPanelStopsTheWriteWithItsResult()
        {
            using (PanelStandIn panel = new PanelStandIn(TYP, SERIAL, PASS))
            {
                panel.SetVersion(1, 0, 0, 1, 4, 1);
                MirevelDeviceConnect device = Connect(panel.StartTcp(0));
                byte[] soft = Soft(700);

                // A file for another device type
                string path = Write(Image(MirevelDeviceTyp.Sibir_100, 0, 1, 0, soft));
                Sbin sbin = new Sbin(0, false);
                Assert.True(sbin.DecodeFile(path, 0));
                // The header packet names Sibir_100, so the panel refuses it with DeviceWrong.
                Assert.Equal(SbinResult.DeviceWrong, WriteAll(device, sbin));
                Assert.Equal("Файл ПО предназначен для другого типа устройства", Sbin.ResultToString(SbinResult.DeviceWrong));

                // An image whose CRC does not match: the last packet is refused, nothing is kept
                File.Delete(path);
                // The header CRC is wrong but the file CRC is still right, so DecodeFile accepts
                // the file and only the panel refuses it.
                path = Write(Image(TYP, 0, 1, 0, soft, 12345));
                Assert.True(sbin.DecodeFile(path, 0));
                Assert.Equal(SbinResult.ImageCrcWrong, WriteAll(device, sbin));
                Assert.True(sbin.IsLastBlock());
                // Every data packet was accepted, yet a refusal at the end leaves no firmware on
                // the panel.
                Assert.Null(panel.GetFirmware(0));

                // A packet out of order
                Assert.True(sbin.DecodeFile(path, 0));
                Assert.Equal(SbinResult.Ok, sbin.DecodeBlock(device.WriteSbinPacket(0, sbin.GetBlock())));
                sbin.NextBlock();
                // Two steps skip data packet 0, so packet 1 is sent while the panel expects 0.
                sbin.NextBlock();
                Assert.Equal(SbinResult.OrderWrong, sbin.DecodeBlock(device.WriteSbinPacket(0, sbin.GetBlock())));

                // .sbinx: the image for another processor revision is refused, the next one fits
                File.Delete(path);
                path = Write(Image(TYP, 3, 1, 0, soft), Image(TYP, 4, 1, 0, soft));
                Assert.True(sbin.DecodeFile(path, 0));
                // The panel refuses the image with processor revision 3 and takes the one with
                // revision 4 from index 1.
                Assert.Equal(SbinResult.ProcRevWrong, WriteAll(device, sbin));
                Assert.True(sbin.DecodeFile(path, 1));
                Assert.Equal(SbinResult.Ok, WriteAll(device, sbin));
                Assert.Equal(soft, panel.GetFirmware(0));
                device.Disconnect(false);
                File.Delete(path);
            }
        }
    }
}
