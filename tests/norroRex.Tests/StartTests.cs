/*
 * Starts the device program without a service and checks the first screens. These are sign-in with
 * Tenant chosen, the empty-field toast, an update prompt when a newer store version is passed
 * through the environment, and back navigation.
 */
using Xunit;

namespace norroRex.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheAppStartsOnTheSignInScreen()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("Email or Mobile Number", phone.Screen);
                Assert.Contains("(*) Tenant", phone.Screen);
                Assert.Contains("Please Enter Your Email Or Phone Number", phone.Tap("Sign In"));
            }
            // A data folder holding an empty Cash.txt must still open on the sign-in screen.
            var empty = System.IO.Directory.CreateTempSubdirectory("norroRex").FullName;
            System.IO.File.WriteAllText(System.IO.Path.Combine(empty, "Cash.txt"), "");
            using (var phone = new Phone(dataFolder: empty))
                Assert.Contains("Email or Mobile Number", phone.Screen);
        }

        [Fact]
        public void ANewerStoreVersionOffersTheUpdateAndOpensTheStore()
        {
            using (var phone = new Phone(storeVersion: "99.0"))
            {
                Assert.Contains("A new version of Northwind Properties is available on App Store.", phone.Screen);
                Assert.Contains("open: https://store.example/apps/norroRex", phone.Do("yes"));
            }
        }

        [Fact]
        public void BackPopsToTheScreenUnderItAndHidesTheAppOnARoot()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("FORGOT PASSWORD", phone.Tap("Register/Forgot Password?"));
                Assert.Contains("Sign In", phone.Do("back"));
                // Back on the root screen does not close the program; it reports that the app went
                // to the background.
                Assert.Contains("(the app went to the background)", phone.Do("back"));
            }
        }
    }
}
