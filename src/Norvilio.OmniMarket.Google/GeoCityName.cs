/*
 * Holds one city record: its identifier, names in several forms, geographic feature
 * classification, country code and population, with no behavior of its own.
 */
namespace Norvilio.OmniMarket.Google
{
    /// <summary>
    /// Every member marked required must be set in the object initializer, or the construction
    /// fails to compile.
    /// </summary>
    public class GeoCityName
    {
        public required int Id { get; set; }

        public required string Name { get; set; }

        /// <summary>
        /// 城市英文名称
        /// </summary>
        public required string AscIIName { get; set; }

        /// <summary>
        /// 城市中文名称
        /// </summary>
        public required string[] ChinessNames { get; set; }

        /// <summary>
        /// 其他名称
        /// </summary>
        public required string[] AlternateNames { get; set; }

        /// <summary>
        /// 要素地理分类
        /// https://www.geonames.org/export/codes.html
        /// </summary>
        public required string FeatureClass { get; set; }

        /// <summary>
        /// 要素地理编码
        /// https://www.geonames.org/export/codes.html
        /// </summary>
        public required string FeatureCode { get; set; }

        public required string ContryCode { get; set; }

        /// <summary>
        /// Not required, so it stays 0 when the initializer omits it.
        /// </summary>
        public long Population { get; set; }
    }
}
