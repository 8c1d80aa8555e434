// Stand-in for Xamarin.Essentials, whose portable build (the one NuGet gives this platform) throws on every call: the machine's network state and the running app's version.
using System.Net.NetworkInformation;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Internet
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => Assembly.GetEntryAssembly().GetName().Version.ToString();
    }
}
