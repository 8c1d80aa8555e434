/*
 * Signs users in through Phone against a new WebService and checks the main page. It covers which
 * shortcut tiles a technician and a tenant user get, and how the side menu counts unread
 * notifications and drops the count once the list has been opened. It also checks that the menu
 * photo rejects a file that is not a picture and crops an image to a square. Each test opens its
 * own service and phone and disposes both when it ends.
 */
using Xunit;

namespace norroRex.Tests
{
    public class MainPageTests
    {
        [Fact]
        public void ATechnicianGetsTheTechniciansTilesAndTheMenuCountsUnreadNotifications()
        {
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                // Staff sign-in answers a location toast instead of the tiles until a position is
                // set, as SignInTests shows, so the position is given first.
                phone.Do("position 25.2048 55.2708");
                var tiles = phone.SignIn("tech", "tech123", employee: true);
                foreach (var tile in new[] { "SourtCut1Technician.png", "SourtCut2Technician.png", "SourtCut3Technician.png", "SourtCut2Customer.png", "AccountSettingsMenu.png", "NotificationMenu.png", "PPM.png" })
                    Assert.Contains(tile, tiles);
                Assert.DoesNotContain("LocationTracker.png", tiles);
                Assert.DoesNotContain("SourtCut4Customer.png", tiles);
                var menu = phone.Tap("MenuControl.png");
                Assert.Contains("Ali Hassan", menu);
                Assert.Contains("Notifications (1)", menu);
                // The leading spaces are part of the text Phone.Number matches, so only a line
                // with that indentation before the word counts.
                Assert.Contains("New task 1060 assigned to you", phone.Tap("  Notifications"));
                // The first back leaves the notification list and the second leaves the menu; the
                // PPM tile in the answer shows the tiles are back, and viewing the list has
                // cleared the count checked next.
                phone.Do("back");
                Assert.Contains("PPM.png", phone.Do("back"));
                Assert.DoesNotContain("Notifications (1)", phone.Tap("MenuControl.png"));
                Assert.Contains("PPM.png", phone.Tap("  Home"));
            }
        }

        [Fact]
        public void ATenantUserWithoutTheThirdTileGetsTheFourthAndTheRestOfTheMenu()
        {
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                var tiles = phone.SignIn("user@example.com", "user123");
                foreach (var tile in new[] { "SourtCut1Customer.png", "SourtCut2Customer.png", "SourtCut4Customer.png", "AccountSettingsMenu.png", "NotificationMenu.png" })
                    Assert.Contains(tile, tiles);
                Assert.DoesNotContain("SourtCut3Customer.png", tiles);
            }
        }

        [Fact]
        public void TheUsersPhotoIsChangedToACroppedSquare()
        {
            using (var service = new WebService())
            using (var phone = service.Phone())
            {
                phone.SignIn("tenant@example.com", "tenant123");
                phone.Tap("MenuControl.png");
                phone.Do("picture " + System.IO.Path.Combine(Phone.Root, "README.md"));
                Assert.Contains("toast: Please choose another picture", phone.Tap("male.png"));
                // The picture command sets what the next tap on the photo picks; a real image
                // leads to the crop screen, and Crop returns to the menu with the square photo.
                phone.Do("picture " + TaskUpdateTests.Photo);
                Assert.Contains("CROP PICTURE", phone.Tap("male.png"));
                var menu = phone.Tap("( Crop )");
                Assert.Contains("image picture 48x48", menu);
                Assert.Contains("Tina Tenant", menu);
            }
        }
    }
}
