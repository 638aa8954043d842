using System.IO;
using Xunit;

namespace Shizuku.Tests
{
    public class ToolsTests
    {
        [Theory]
        [InlineData("ExcelCommunicator.exe")]
        [InlineData("ScheduleEditor.exe")]
        public void WithoutExclusivePortTheToolSaysSo(string exe)
        {
            // A fresh install holds only the programs and no emulator has run in it, so the port
            // file is absent.
            string dir = Programs.Install();
            string output = Programs.Run(Path.Combine(dir, exe), dir);
            Assert.Contains("Couldn't find \"ExclusivePort.csv\"", output);
        }
    }
}
