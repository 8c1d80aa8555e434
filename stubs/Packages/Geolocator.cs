// Stand-in for Plugin.Geolocator, which no registry here serves: the position the device is set to, (0, 0) while it has none.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
        public double Latitude { get; }
        public double Longitude { get; }
    }
}

namespace Plugin.Geolocator
{
    public class Geolocator
    {
        public Position Position { get; set; } = new Position(0, 0);

        public Task<Position> GetPositionAsync(TimeSpan timeout, CancellationToken? token = null, bool includeHeading = false)
        {
            return Task.FromResult(Position);
        }
    }

    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }
}
