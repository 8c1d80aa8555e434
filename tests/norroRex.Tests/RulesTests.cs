/*
 * Unit tests for two Settings helpers, called directly in the test process instead of through a
 * phone.
 */
using Xunit;

namespace norroRex.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Starts the device program's platform once, before any test of the class uses Settings
        /// in-process.
        /// </summary>
        static RulesTests()
        {
            norroRex.Device.Program.StartPlatform();
        }

        [Fact]
        public void GetJsonReadsTheTextOfAnAsmxReply()
        {
            var reply = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<string xmlns=\"http://tempuri.org/\">{\"CompanyId\":\"Potential\"}</string>";
            // GetJson returns the inner text of the string element, whether it is a JSON object or
            // a bare value such as false.
            Assert.Equal("{\"CompanyId\":\"Potential\"}", Settings.GetJson(reply));
            Assert.Equal("false", Settings.GetJson("<?xml version=\"1.0\" encoding=\"utf-8\"?><string xmlns=\"http://tempuri.org/\">false</string>"));
        }

        /// <summary>
        /// The empty address counts as valid; an address with its dot before the @ and none after
        /// it fails.
        /// </summary>
        [Theory]
        [InlineData("tenant@example.com", true)]
        [InlineData("", true)]
        [InlineData("tenant.example@com", false)]
        [InlineData("tenant", false)]
        public void IsValidEmailWantsAnAtBeforeTheLastDot(string email, bool valid)
        {
            Assert.Equal(valid, Settings.IsValidEmail(email));
        }
    }
}
