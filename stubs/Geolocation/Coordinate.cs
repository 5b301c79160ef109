// Stand-in for the Geolocation package: the members that Norvilio.OmniMarket.Google's GoogleMapBrowserTask.cs uses.
namespace Geolocation;

/// <summary>A point in degrees; <c>default</c> is (0, 0).</summary>
public readonly struct Coordinate(double latitude, double longitude)
{
    public double Latitude { get; } = latitude;
    public double Longitude { get; } = longitude;
}

public enum DistanceUnit
{
    Miles,
    Kilometers,
}

/// <summary>The latitude/longitude box that holds every point within <c>distance</c> of the centre.</summary>
public sealed class CoordinateBoundaries
{
    private const double EarthRadiusKilometers = 6371.0088;
    private const double KilometersPerMile = 1.609344;

    public CoordinateBoundaries(double latitude, double longitude, double distance, DistanceUnit unit = DistanceUnit.Miles)
    {
        var kilometers = unit == DistanceUnit.Miles ? distance * KilometersPerMile : distance;
        var latDelta = kilometers / EarthRadiusKilometers * 180 / Math.PI;
        var lonDelta = latDelta / Math.Max(Math.Cos(latitude * Math.PI / 180), 1e-6);
        MinLatitude = Math.Max(latitude - latDelta, -90);
        MaxLatitude = Math.Min(latitude + latDelta, 90);
        MinLongitude = Wrap(longitude - Math.Min(lonDelta, 180));
        MaxLongitude = Wrap(longitude + Math.Min(lonDelta, 180));
    }

    public double MinLatitude { get; }
    public double MaxLatitude { get; }
    public double MinLongitude { get; }
    public double MaxLongitude { get; }

    private static double Wrap(double longitude) => longitude > 180 ? longitude - 360 : longitude < -180 ? longitude + 360 : longitude;
}
