/*
 * Checks that DVDRegisterObj reads its settings from a DVDRegister.ini in the test's own empty
 * folder, which Report rewrites before each read.
 */
using System.IO;
using DVDRegister;
using Xunit;

namespace VelvoVo.Tests
{
    public class DVDRegisterObjTests : InTempFolder
    {
        private static void Report(string values)
        {
            File.WriteAllText("DVDRegister.ini", "[DVDRegister]\n" + values + "\n");
        }

        [Theory]
        [InlineData("1", DVDRegisterObj.ShowType.Show)]
        [InlineData("2", DVDRegisterObj.ShowType.Wait)]
        [InlineData("7", DVDRegisterObj.ShowType.Hide)]
        public void IsShowWindowMapsTheLibraryNumber(string number, DVDRegisterObj.ShowType expected)
        {
            Report("ShowWindow=" + number);
            Assert.Equal(expected, new DVDRegisterObj().IsShowWindow);
        }

        [Fact]
        public void SerialNumberKeepsTheLastNonEmptySerial()
        {
            // The object is made before the file exists, so the serial is read when the property
            // is asked for, not when it is built.
            var register = new DVDRegisterObj();
            Report("MBSN=SN123");
            Assert.Equal("SN123", register.SerialNumber);

            Report("MBSN=");
            Assert.Equal("SN123", register.SerialNumber);
        }
    }
}
