/*
 * Checks the sign-in answers and the saved session. Each failed SignIn leaves the sign-in screen
 * up, so the same phone retries. The session test keeps one data folder across three phones: the
 * second opens straight on the tiles, and after it signs out the third opens on Sign In.
 */
using Xunit;

namespace norroRex.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInChecksTheUserAndThePasswordAndAsksStaffForTheirPosition()
        {
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                Assert.Contains("toast: User is not found", phone.SignIn("nobody@example.com", "secret1"));
                Assert.Contains("toast: Password is not correct", phone.SignIn("tenant@example.com", "wrong1"));
                Assert.Contains("SourtCut1Customer.png", phone.SignIn("tenant@example.com", "tenant123"));
            }
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                Assert.Contains("toast: Please open location", phone.SignIn("tech", "tech123", employee: true));
                // The typed fields stay filled, so once a position is set, a plain tap on Sign In
                // is enough.
                phone.Do("position 25.2 55.3");
                Assert.Contains("SourtCut1Technician.png", phone.Tap("Sign In"));
            }
        }

        [Fact]
        public void TheSavedSessionOpensTheMainPageUntilSignOut()
        {
            using (var service = new WebService())
            {
                // The folder is kept so the next two phones start from what this one saved.
                string data;
                using (var phone = service.Phone())
                {
                    data = phone.DataFolder;
                    phone.SignIn("tenant@example.com", "tenant123");
                }
                using (var phone = service.Phone(data))
                {
                    Assert.Contains("SourtCut1Customer.png", phone.Screen);
                    phone.Tap("MenuControl.png");
                    Assert.Contains("Sign In", phone.Tap("LogOut"));
                }
                using (var phone = service.Phone(data))
                    Assert.Contains("Sign In", phone.Screen);
            }
        }
    }
}
