/*
 * Covers two password flows: resetting a forgotten password with an emailed code, and a forced
 * change at first sign-in. The code is not read from the screen. It comes from service.Console:
 * the last outbox line sent to the tenant, whose final word is the code.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace norroRex.Tests
{
    public class PasswordTests
    {
        [Fact]
        public void ACodeSentToTheMaskedEmailLetsTheTenantSetANewPassword()
        {
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                phone.Tap("Register/Forgot Password?");
                phone.Type("Search with your Email", "nobody@example.com");
                Assert.Contains("toast: Your search did not return any results", phone.Tap("( Search )"));
                phone.Type("Search with your Email", "tenant@example.com");
                // The search answers masked contact details: the email keeps its first two
                // characters and its domain, and the mobile number keeps its first two digits and
                // its last digit.
                Assert.Contains("te****@example.com", phone.Tap("( Search )"));
                Assert.Contains("05*******1", phone.Screen);
                Assert.Contains("ENTER THE CODE", phone.Tap("( Continue )"));
                // Taking the last matching line picks the newest message if several were sent.
                var code = service.Console.Last(line => line.StartsWith("outbox: to tenant@example.com")).Split(' ').Last();
                phone.Type("Code", "000000");
                Assert.Contains("toast: The code is not correct", phone.Tap("( Continue )"));
                phone.Type("Code", code);
                Assert.Contains("NEW PASSWORD", phone.Tap("( Continue )"));
                phone.Type("New Password", "newpass1");
                phone.Type("Repeat Password", "other12");
                Assert.Contains("toast: Password is not matched", phone.Tap("( Save )"));
                phone.Type("Repeat Password", "newpass1");
                Assert.Contains("Sign In", phone.Tap("( Save )"));
                // Save leaves the Sign In screen up, and SignIn is called twice on it; only the
                // new password opens the tiles.
                Assert.Contains("toast: Password is not correct", phone.SignIn("tenant@example.com", "tenant123"));
                Assert.Contains("SourtCut1Customer.png", phone.SignIn("tenant@example.com", "newpass1"));
            }
        }

        [Fact]
        public void AUserWhoMustChangeThePasswordDoesSoAtSignIn()
        {
            using (var service = new WebService())
            {
                using (var phone = service.Phone())
                {
                    Assert.Contains("NEW PASSWORD", phone.SignIn("new@example.com", "first123"));
                    phone.Type("New Password", "second12");
                    phone.Type("Repeat Password", "second12");
                    Assert.Contains("SourtCut1Customer.png", phone.Tap("( Save )"));
                }
                // A second phone gets in with the new password, so the change outlived the first
                // phone's session.
                using (var phone = service.Phone())
                    Assert.Contains("SourtCut1Customer.png", phone.SignIn("new@example.com", "second12"));
            }
        }
    }
}
