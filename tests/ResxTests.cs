/*
 * Checks that MultiLanguage.GetString returns non-empty text for one sample key in each resource
 * group. Each InlineData row pairs a group name with a key that group should hold, and each row
 * runs as its own test case.
 */
using Resource.Resx;
using Xunit;

namespace Tests
{
    public class ResxTests
    {
        [Theory]
        [InlineData("ECATUpDown", "DownloadErr")]
        [InlineData("EDSHandling", "NO_ITEM_SELECTED")]
        [InlineData("EIPPara", "BC_INTV")]
        [InlineData("Exception", "error0x7203")]
        [InlineData("FastConnectForm", "CONNECTED")]
        [InlineData("FileManager", "SEARCH_TEXT")]
        [InlineData("IOConn", "ADDRESS")]
        [InlineData("IOConnMonitor", "0005")]
        [InlineData("Layout", "CLOSE")]
        [InlineData("Main", "DETECTED_ATTACK_ESI_FILES")]
        [InlineData("MessageWindow", "WARNINGS")]
        public void ReturnsTextOfKeyInEachGroup(string group, string key)
        {
            // Fails on null as well as on an empty string.
            Assert.False(string.IsNullOrEmpty(MultiLanguage.GetString(group, key)));
        }
    }
}
