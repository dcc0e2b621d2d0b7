using System;
using System.Diagnostics;
using System.IO;
using PrireTia;
using PrireTia.CHDU;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The CHDU driver over its stand-in (stubs/Chdu/chdu.c), which the test starts on a
    /// pseudo-terminal linked as COM9 in a new folder, with its data file beside it. The modem
    /// lines the pseudo-terminal lacks come from stubs/FT4000/modemlines.c, preloaded into the
    /// test host.
    /// </summary>
    public class ChduDriverTests : IDisposable
    {
        private readonly string folder = TestSupport.NewFolder();
        private Process device;
        private ChduDriver driver;

        private ChduDriver Driver()
        {
            return new ChduDriver(new ChduDriverSettings { PortName = Path.Combine(folder, "COM9"), PortReadTimeOut = 5000 });
        }

        private ChduDriver OnDevice()
        {
            string data = Path.Combine(folder, "chdu.dat");
            File.WriteAllText(data, "serial CHDU-0042\nfiscal 88812345\n");
            var info = new ProcessStartInfo(Path.Combine(TestSupport.OutputDir, "chdu"), "\"" + Path.Combine(folder, "COM9") + "\" \"" + data + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            device = Process.Start(info);
            Assert.StartsWith("ready ", device.StandardOutput.ReadLine());
            driver = Driver();
            driver.Open();
            return driver;
        }

        public void Dispose()
        {
            if (driver != null) driver.Close();
            if (device != null && !device.HasExited) device.Kill();
        }

        /// <summary>A receipt longer than a block is written in blocks with its stamp last; it reads back whole, and its stamp, hashed, is the CHDU's new record.</summary>
        [Fact]
        public void WrittenMessageReadsBackWithItsStamp()
        {
            ChduDriver driver = OnDevice();
            string request = "<ekasa>" + new string('x', 1200) + "</ekasa>";
            var message = new ChduMessage(EMessageType._0A) { Request = request, Response = "<uid>O-1</uid>" };
            MessageStamp stamp = driver.CreateMessageStamp();
            stamp.Total_P1 += 12.50m;
            stamp.Amount = 12.50m;
            message.Stamp = stamp;

            ChduResultWriteBlock written = driver.WriteMessage(message, false);
            ChduMessage back = driver.ReadMessage(written.UniqueBlockIdentifier);

            Assert.Equal(4, written.Count);
            Assert.Equal(written.Count, back.BlockCount);
            Assert.Equal(request, back.Request);
            Assert.Equal("<uid>O-1</uid>", back.Response);
            Assert.Equal(EMessageType._0A, back.StartBlockIndex.MessageType);
            Assert.NotEmpty(back.Stamp.HashCode);
            Assert.True(back.Stamp.CheckHash());
            Assert.Equal(12.50m, driver.CreateMessageStamp().Total_P1);
        }

        [Fact]
        public void ReadingABlockThatDoesNotExistGivesUnknownBlock()
        {
            ChduDriver driver = OnDevice();
            var error = Assert.Throws<PrireTiaException>(() => driver.ReadBlock(driver.GetUsedBlockCount()));
            Assert.Equal((int)PrireTiaErrorCode.Chdu.UnknownBlock, error.ErrorCode);
        }

        [Fact]
        public void DriverWithoutItsDeviceGivesItsConnectError()
        {
            var error = Assert.Throws<PrireTiaException>(() => Driver().Open());
            Assert.Equal((int)PrireTiaErrorCode.Chdu.ConnectingError, error.ErrorCode);
        }
    }
}
