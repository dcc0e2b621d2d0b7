using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>CommandLine.exe in a terminal (Console.ReadKey needs one: script gives it a pty).</summary>
    public class CommandLineTests
    {
        private static int RunInTerminal(string argument, string keys, out string output)
        {
            string exe = Path.Combine(TestSupport.OutputDir, "CommandLine.exe");
            return TestSupport.Run("script", "-qec \"mono " + exe + " " + argument + "\" /dev/null", TestSupport.OutputDir, out output, keys);
        }

        [Fact]
        public void NoArgumentAsksForOneAndFails()
        {
            int code = RunInTerminal("", "a", out string output);
            Assert.Contains("Enter a argument.", output);
            Assert.Equal(255, code);
        }

        [Theory]
        [InlineData("ay", 0)]
        [InlineData("an", 255)]
        public void ArgumentIsEchoedAndOnlyYesSucceeds(string keys, int expected)
        {
            int code = RunInTerminal("hello", keys, out string output);
            Assert.Contains("hello", output);
            Assert.Contains("Communication with fiscal printer ...", output);
            Assert.Equal(expected, code);
        }
    }
}
