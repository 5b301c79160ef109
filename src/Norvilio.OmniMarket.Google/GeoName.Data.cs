/*
 * Builds the static country and city lists once, when the type is first used. Countries are copied
 * field by field from Region.All. Cities are streamed from an embedded tab-separated resource that
 * is delta-coded: a header line sets the country and feature code for the lines after it and
 * resets the running id, and each numeric line adds its delta to that id.
 */
using Norvilio.OmniMarket.CodeTables;

namespace Norvilio.OmniMarket.Google;

public partial class GeoName
{
    static GeoName()
    {
        // 国家与地区取自 CodeTables 的 Region.All（同一份 GeoNames 数据）
        CountryNames = [.. Region.All.Select(x => new GeoCountryName
        {
            Id = x.Id,
            ISO = x.ISO,
            ISO3 = x.ISO3,
            ISONumeric = x.ISONumeric,
            Fips = x.Fips,
            Continent = x.Continent,
            CurrencyCode = x.CurrencyCode,
            CurrencyName = x.CurrencyName,
            Phone = x.Phone,
            Name = x.Name,
            ChinessName = x.ChinessName,
            Tld = x.Tld,
        })];
        CityNames = [.. ReadCityNames()];
    }

    /// <summary>
    /// 读取内嵌的 GeoName.Cities.tsv：“国家代码&lt;TAB&gt;要素编码”一行开始一组，组内每行“id 与上一行之差&lt;TAB&gt;名称”
    /// </summary>
    static IEnumerable<GeoCityName> ReadCityNames()
    {
        // If the resource is missing, the stream is null and the StreamReader constructor throws,
        // so the type initializer fails.
        using var reader = new StreamReader(typeof(GeoName).Assembly.GetManifestResourceStream("GeoName.Cities.tsv")!);
        string country = "", featureCode = "";
        var id = 0;
        while (reader.ReadLine() is { } line)
        {
            if (line.Length == 0 || line[0] == '#')
                continue;
            var tab = line.IndexOf('\t');
            // A line that does not start with a digit is a group header, split at its first tab
            // into country code and feature code.
            if (!char.IsAsciiDigit(line[0]))
            {
                country = line[..tab];
                featureCode = line[(tab + 1)..];
                // Resetting to zero makes the first delta of each group an absolute id.
                id = 0;
                continue;
            }
            // Example: lines "120", "3" and "5" in one group give ids 120, 123 and 128.
            id += int.Parse(line.AsSpan(0, tab));
            yield return new GeoCityName
            {
                Id = id,
                Name = line[(tab + 1)..],
                AscIIName = "",
                ChinessNames = [],
                AlternateNames = [],
                FeatureClass = "P",
                FeatureCode = featureCode,
                ContryCode = country,
            };
        }
    }
}
