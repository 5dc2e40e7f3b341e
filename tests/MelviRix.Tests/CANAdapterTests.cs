using System;
using System.Collections.Generic;
using System.IO;
using MelviRix.Device.CAN;
using Xunit;

namespace MelviRix.Tests
{
    /// <summary>
    /// The adapter is the MiniOS7 stand-in's folder; one class, so its tests never run at once. It
    /// logs, so it shares the LogWriter collection with LogTests.
    /// </summary>
    [Collection("LogWriter")]
    public class CANAdapterTests
    {
        private readonly string adapterDir;

        public CANAdapterTests()
        {
            // A GUID in the name gives each test instance its own folder, because xUnit builds a
            // new class instance for every test.
            adapterDir = Path.Combine(Path.GetTempPath(), "wtcan-adapter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(adapterDir);
            Environment.SetEnvironmentVariable("MINIOS7_ADAPTER_DIR", adapterDir);
        }

        private void Adapter(string serial, long diskSize = 1000)
        {
            File.WriteAllLines(Path.Combine(adapterDir, "adapter.ini"), new[]
            {
                "ip=192.168.0.5", "mask=255.255.255.0", "gate=192.168.0.1", "alias=CAN1", "mac=00-0D-E0-00-00-01",
                "serial=" + serial, "disksize=" + diskSize,
            });
        }

        /// <summary>
        /// Makes a zero-filled file of size bytes under its own fresh temp folder, so the upload
        /// keeps exactly the given name and files never clash.
        /// </summary>
        private string LocalFile(string name, int size)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            path = Path.Combine(path, name);
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        [Fact]
        public void SearchListsTheAdapterAndAnAddressChangeMovesIt()
        {
            Adapter("01 02 03 04 05 06 07 08");
            List<CANAdapterCommSetting> adapters;
            new CANAdapterConfigurator().SearchAdapter(out adapters);
            Assert.Single(adapters);
            Assert.Equal("192.168.0.5", adapters[0].IP);
            Assert.Equal("CAN1", adapters[0].Alias);

            new CANAdapterConfigurator().SetCommAddress("192.168.0.5", "192.168.1.7", "255.255.0.0", "192.168.1.1");

            new CANAdapterConfigurator().SearchAdapter(out adapters);
            Assert.Equal("192.168.1.7", adapters[0].IP);
            Assert.Equal("255.255.0.0", adapters[0].SubnetMask);
            Assert.Equal("192.168.1.1", adapters[0].GateWay);
            // The MAC is not among the changed values, so it must survive the rewrite of the
            // settings file.
            Assert.Equal("00-0D-E0-00-00-01", adapters[0].MacAddress);
        }

        [Fact]
        public void WriteFileUploadsWhatFitsAndReportsFullDiskAndLostConnection()
        {
            Adapter("01 02 03 04 05 06 07 08", 1000);
            CANAdapterConfigurator configurator = new CANAdapterConfigurator();
            configurator.Connect("192.168.0.5");

            // With disk size 1000, the 600-byte upload leaves 400 bytes free, so the next 401-byte
            // file is one byte too many.
            Assert.Equal(CANErrorCode.None, configurator.WriteFile(LocalFile("CANSET.TXT", 600)));
            Assert.Equal(600, new FileInfo(Path.Combine(adapterDir, "disk", "CANSET.TXT")).Length);
            Assert.Equal(CANErrorCode.NotEnoughSpace, configurator.WriteFile(LocalFile("MBT00.EXE", 401)));

            configurator.EraseDisk();
            Assert.Empty(Directory.GetFiles(Path.Combine(adapterDir, "disk")));

            configurator.Connect("192.168.0.99");
            Assert.Equal(CANErrorCode.CommError, configurator.WriteFile(LocalFile("AUTOEXEC.BAT", 10)));
        }

        [Fact]
        public void HardwareSerialIsMadeFromEightBytes()
        {
            Adapter("01 02 03 04 05 06 07 08");
            CANAdapterConfigurator configurator = new CANAdapterConfigurator();
            configurator.Connect("192.168.0.5");
            string serialNo;
            Assert.True(configurator.ReadHardwareSerialNo(out serialNo));
            // Eight serial bytes are expected to give this text. Once the file is rewritten with
            // seven bytes the read must fail, which shows that each read goes back to the adapter.
            Assert.Equal("120E4F", serialNo);

            Adapter("01 02 03 04 05 06 07");
            Assert.False(configurator.ReadHardwareSerialNo(out serialNo));
        }
    }
}
