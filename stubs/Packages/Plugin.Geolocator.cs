// Stand-in for the Plugin.Geolocator package (3.x call shape). The host gives the device's fix:
// CrossGeolocator.Current = new GeolocatorImplementation { Position = new Position(lat, lon) }.
// With no fix, GetPositionAsync fails at once, as a phone without one does after its timeout.
// Not the real package.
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

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }

        Task<Position> GetPositionAsync(int timeoutMilliseconds, CancellationToken? token, bool includeHeading);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; set; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation : IGeolocator
    {
        /// <summary>
        /// The device's current fix; null when it has none.
        /// </summary>
        public Position Position { get; set; }

        public double DesiredAccuracy { get; set; }

        public Task<Position> GetPositionAsync(int timeoutMilliseconds, CancellationToken? token, bool includeHeading)
        {
            Position position = Position;
            if (position == null)
            {
                return Task.FromException<Position>(new TimeoutException("No position fix within " + timeoutMilliseconds + " ms."));
            }
            return Task.FromResult(new Position(position.Latitude, position.Longitude));
        }
    }
}
