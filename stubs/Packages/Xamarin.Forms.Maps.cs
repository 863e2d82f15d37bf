// Stand-in for the Xamarin.Forms.Maps package: a map view keeping its region and pins, and a
// geocoder that looks addresses up in a list the host gives (Geocoder.Addresses; none when
// unset). Not the real package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }

    public class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public class Pin
    {
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }
    }

    public class Map : View
    {
        public IList<Pin> Pins { get; } = new List<Pin>();

        /// <summary>
        /// The region last moved to; null until the first move.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan;
        }
    }

    public class Geocoder
    {
        /// <summary>
        /// The addresses the geocoder knows, with their positions.
        /// </summary>
        public static IDictionary<string, Position> Addresses { get; set; }

        /// <summary>
        /// The positions of the known addresses that contain the given text, ignoring case.
        /// </summary>
        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            IDictionary<string, Position> addresses = Addresses ?? new Dictionary<string, Position>();
            IEnumerable<Position> positions = addresses
                .Where(pair => pair.Key.Contains(address.Trim(), StringComparison.OrdinalIgnoreCase))
                .Select(pair => pair.Value)
                .ToList();
            return Task.FromResult(positions);
        }
    }
}
