namespace Norvilio.OmniMarket.Google
{
    public class GeoCountryName
    {
        public required int Id { get; set; }

        /// <summary>
        /// ISO-3166 2-letter country code
        /// </summary>
        public required string ISO { get; set; }

        /// <summary>
        /// ISO-3166 3-letter country code
        /// </summary>
        public required string ISO3 { get; set; }

        /// <summary>
        /// ISO-3166 numeric country code
        /// </summary>
        public required int ISONumeric { get; set; }

        /// <summary>
        /// FIPS 10-4 country code
        /// </summary>
        public required string Fips { get; set; }

        /// <summary>
        /// Continent
        /// </summary>
        public required string Continent { get; set; }

        /// <summary>
        /// ISO-4217 currency code
        /// </summary>
        public required string CurrencyCode { get; set; }

        /// <summary>
        /// ISO-4217 currency name
        /// </summary>
        public required string CurrencyName { get; set; }

        /// <summary>
        /// Phone country code
        /// </summary>
        public required string Phone { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public required string Name { get; set; }

        /// <summary>
        /// 中文名称
        /// </summary>
        public required string ChinessName { get; set; }

        /// <summary>
        /// TLD
        /// </summary>
        public required string Tld { get; set; }
    }
}
