/*
 * Holds a fixed, in-memory reference table of countries and regions, with each record bundling
 * identifiers (a numeric Id, two- and three-letter ISO codes, the ISO numeric code, a FIPS code),
 * the continent code, currency code and name, dialling code, English and Chinese names, and the
 * country-code domain suffix. Every record is built once as a static object initializer inside the
 * All array, and nothing in the class changes it afterwards. The DataAnnotations import supplies
 * the Display attributes, which attach Chinese labels to several properties so that UI or export
 * code reading those attributes can show column captions.
 */
using System.ComponentModel.DataAnnotations;

namespace Norvilio.OmniMarket.CodeTables
{
    /// <summary>
    /// Has no access modifier, so it is internal to its assembly. All twelve properties are
    /// required and init-only: an entry in All that leaves out any one of them, for example Tld,
    /// fails to compile, and once built a record cannot change. Missing data is written as an empty
    /// string rather than null, as with Antarctica's currency and phone or Kosovo's Tld. ISONumeric
    /// is an int, so leading zeros are lost: Afghanistan holds 4, and 4.ToString("D3") restores
    /// "004". Phone is free text, such as "86", "+1-268" or "+1-809 and 1-829", and cannot be
    /// parsed as a number. The array is not sorted by ISO, because XK sits between KR and KW and CS
    /// and AN come after ZW. Phone "1" and Tld ".gp" each appear on more than one entry, so neither
    /// identifies a single region.
    /// </summary>
    class Region
    {
        /// <summary>
        /// 国家和地区信息（整合了基础国家信息、货币信息和电话区号）
        /// </summary>
        public static readonly Region[] All = new Region[]
        {
            new() { Id = 3041565, ISO = "AD", ISO3 = "AND", ISONumeric = 20, Fips = "AN", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "376", Name = "Andorra", ChinessName = "安道尔" ,Tld=".ad"},
            new() { Id = 290557, ISO = "AE", ISO3 = "ARE", ISONumeric = 784, Fips = "AE", Continent = "AS", CurrencyCode = "AED", CurrencyName = "Dirham", Phone = "971",     Name="United Arab Emirates" ,ChinessName="阿联酋",Tld=".ae"},
            new() { Id = 1149361, ISO = "AF", ISO3 = "AFG", ISONumeric = 4, Fips = "AF", Continent = "AS", CurrencyCode = "AFN", CurrencyName = "Afghani", Phone = "93" ,Name="Afghanistan" ,ChinessName="阿富汗",Tld=".af"},
            new() { Id = 3576396, ISO = "AG", ISO3 = "ATG", ISONumeric = 28, Fips = "AC", Continent = "NA", CurrencyCode = "XCD", CurrencyName = "Dollar", Phone = "+1-268", Name = "Antigua and Barbuda" ,ChinessName="安提瓜和巴布达",Tld=".ag"},
            new() { Id = 3573511, ISO = "AI", ISO3 = "AIA", ISONumeric = 660, Fips = "AV", Continent = "NA", CurrencyCode = "XCD", CurrencyName = "Dollar", Phone = "+1-264", Name = "Anguilla" ,ChinessName="安圭拉",Tld=".ai"},
            new() { Id = 783754, ISO = "AL", ISO3 = "ALB", ISONumeric = 8, Fips = "AL", Continent = "EU", CurrencyCode = "ALL", CurrencyName = "Lek", Phone = "355",   Name = "Albania" ,ChinessName="阿尔巴尼亚",Tld=".al"},
            new() { Id = 174982, ISO = "AM", ISO3 = "ARM", ISONumeric = 51, Fips = "AM", Continent = "AS", CurrencyCode = "AMD", CurrencyName = "Dram", Phone = "374",    Name = "Armenia" ,ChinessName="亚美尼亚",Tld=".am"},
            new() { Id = 3351879, ISO = "AO", ISO3 = "AGO", ISONumeric = 24, Fips = "AO", Continent = "AF", CurrencyCode = "AOA", CurrencyName = "Kwanza", Phone = "244",  Name = "Angola" ,ChinessName="安哥拉",Tld=".ao"},
            new() { Id = 6697173, ISO = "AQ", ISO3 = "ATA", ISONumeric = 10, Fips = "AY", Continent = "AN", CurrencyCode = "", CurrencyName = "", Phone = "",     Name = "Antarctica" ,ChinessName="南极洲",Tld=".aq"},
            new() { Id = 3865483, ISO = "AR", ISO3 = "ARG", ISONumeric = 32, Fips = "AR", Continent = "SA", CurrencyCode = "ARS", CurrencyName = "Peso", Phone = "54",   Name = "Argentina" ,ChinessName="阿根廷",Tld=".ar"},
            new() { Id = 5880801, ISO = "AS", ISO3 = "ASM", ISONumeric = 16, Fips = "AQ", Continent = "OC", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "+1-684", Name = "American Samoa" ,ChinessName="美属萨摩亚",Tld=".as"},
            new() { Id = 2782113, ISO = "AT", ISO3 = "AUT", ISONumeric = 40, Fips = "AU", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "43",     Name = "Austria" ,ChinessName="奥地利",Tld=".at"},
            new() { Id = 2077456, ISO = "AU", ISO3 = "AUS", ISONumeric = 36, Fips = "AS", Continent = "OC", CurrencyCode = "AUD", CurrencyName = "Dollar", Phone = "61",    Name = "Australia" ,ChinessName="澳大利亚",Tld=".au"},
            new() { Id = 3577279, ISO = "AW", ISO3 = "ABW", ISONumeric = 533, Fips = "AA", Continent = "NA", CurrencyCode = "AWG", CurrencyName = "Guilder", Phone = "297", Name = "Aruba" ,ChinessName="阿鲁巴",Tld=".aw"},
            new() { Id = 661882, ISO = "AX", ISO3 = "ALA", ISONumeric = 248, Fips = "", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "+358-18", Name = "Aland Islands" ,ChinessName="奥兰",Tld=".ax"},
            new() { Id = 587116, ISO = "AZ", ISO3 = "AZE", ISONumeric = 31, Fips = "AJ", Continent = "AS", CurrencyCode = "AZN", CurrencyName = "Manat", Phone = "994",  Name = "Azerbaijan" ,ChinessName="阿塞拜疆",Tld=".az"},
            new() { Id = 3277605, ISO = "BA", ISO3 = "BIH", ISONumeric = 70, Fips = "BK", Continent = "EU", CurrencyCode = "BAM", CurrencyName = "Marka", Phone = "387",  Name = "Bosnia and Herzegovina" ,ChinessName="波黑",Tld=".ba"},
            new() { Id = 3374084, ISO = "BB", ISO3 = "BRB", ISONumeric = 52, Fips = "BB", Continent = "NA", CurrencyCode = "BBD", CurrencyName = "Dollar", Phone = "+1-246", Name = "Barbados" ,ChinessName="巴巴多斯",Tld=".bb"},
            new() { Id = 1210997, ISO = "BD", ISO3 = "BGD", ISONumeric = 50, Fips = "BG", Continent = "AS", CurrencyCode = "BDT", CurrencyName = "Taka", Phone = "880",   Name = "Bangladesh" ,ChinessName="孟加拉国",Tld=".bd"},
            new() { Id = 2802361, ISO = "BE", ISO3 = "BEL", ISONumeric = 56, Fips = "BE", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "32",     Name = "Belgium" ,ChinessName="比利时",Tld=".be"},
            new() { Id = 2361809, ISO = "BF", ISO3 = "BFA", ISONumeric = 854, Fips = "UV", Continent = "AF", CurrencyCode = "XOF", CurrencyName = "Franc", Phone = "226",  Name = "Burkina Faso" ,ChinessName="布基纳法索",Tld=".bf"},
            new() { Id = 732800, ISO = "BG", ISO3 = "BGR", ISONumeric = 100, Fips = "BU", Continent = "EU", CurrencyCode = "BGN", CurrencyName = "Lev", Phone = "359",    Name = "Bulgaria" ,ChinessName="保加利亚",Tld=".bg"},
            new() { Id = 290291, ISO = "BH", ISO3 = "BHR", ISONumeric = 48, Fips = "BA", Continent = "AS", CurrencyCode = "BHD", CurrencyName = "Dinar", Phone = "973",  Name = "Bahrain" ,ChinessName="巴林",Tld=".bh"},
            new() { Id = 433561, ISO = "BI", ISO3 = "BDI", ISONumeric = 108, Fips = "BY", Continent = "AF", CurrencyCode = "BIF", CurrencyName = "Franc", Phone = "257",  Name = "Burundi" ,ChinessName="布隆迪",Tld=".bi"},
            new() { Id = 2395170, ISO = "BJ", ISO3 = "BEN", ISONumeric = 204, Fips = "BN", Continent = "AF", CurrencyCode = "XOF", CurrencyName = "Franc", Phone = "229", Name = "Benin" ,ChinessName="贝宁",Tld=".bj"},
            new() { Id = 3578476, ISO = "BL", ISO3 = "BLM", ISONumeric = 652, Fips = "TB", Continent = "NA", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "590",  Name = "Saint Barthelemy" ,ChinessName="圣巴泰勒米",Tld=".gp"},
            new() { Id = 3573345, ISO = "BM", ISO3 = "BMU", ISONumeric = 60, Fips = "BD", Continent = "NA", CurrencyCode = "BMD", CurrencyName = "Dollar", Phone = "+1-441", Name = "Bermuda" ,ChinessName="百慕大",Tld=".bm"},
            new() { Id = 1820814, ISO = "BN", ISO3 = "BRN", ISONumeric = 96, Fips = "BX", Continent = "AS", CurrencyCode = "BND", CurrencyName = "Dollar", Phone = "673",  Name = "Brunei" ,ChinessName="文莱",Tld=".bn"},
            new() { Id = 3923057, ISO = "BO", ISO3 = "BOL", ISONumeric = 68, Fips = "BL", Continent = "SA", CurrencyCode = "BOB", CurrencyName = "Boliviano", Phone = "591", Name = "Bolivia" ,ChinessName="玻利维亚",Tld=".bo"},
            new() { Id = 7626844, ISO = "BQ", ISO3 = "BES", ISONumeric = 535, Fips = "", Continent = "NA", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "599",   Name = "Bonaire, Saint Eustatius and Saba " ,ChinessName="荷兰加勒比区",Tld=".bq"},
            new() { Id = 3469034, ISO = "BR", ISO3 = "BRA", ISONumeric = 76, Fips = "BR", Continent = "SA", CurrencyCode = "BRL", CurrencyName = "Real", Phone = "55",   Name = "Brazil" ,ChinessName="巴西",Tld=".br"},
            new() { Id = 3572887, ISO = "BS", ISO3 = "BHS", ISONumeric = 44, Fips = "BF", Continent = "NA", CurrencyCode = "BSD", CurrencyName = "Dollar", Phone = "+1-242", Name = "Bahamas" ,ChinessName="巴哈马",Tld=".bs"},
            new() { Id = 1252634, ISO = "BT", ISO3 = "BTN", ISONumeric = 64, Fips = "BT", Continent = "AS", CurrencyCode = "BTN", CurrencyName = "Ngultrum", Phone = "975", Name = "Bhutan" ,ChinessName="不丹",Tld=".bt"},
            new() { Id = 3371123, ISO = "BV", ISO3 = "BVT", ISONumeric = 74, Fips = "BV", Continent = "AN", CurrencyCode = "NOK", CurrencyName = "Krone", Phone = "",     Name = "Bouvet Island" ,ChinessName="布韦岛",Tld=".bv"},
            new() { Id = 933860, ISO = "BW", ISO3 = "BWA", ISONumeric = 72, Fips = "BC", Continent = "AF", CurrencyCode = "BWP", CurrencyName = "Pula", Phone = "267",    Name = "Botswana" ,ChinessName="博茨瓦纳",Tld=".bw"},
            new() { Id = 630336, ISO = "BY", ISO3 = "BLR", ISONumeric = 112, Fips = "BO", Continent = "EU", CurrencyCode = "BYN", CurrencyName = "Belarusian ruble", Phone = "375",     Name = "Belarus" ,ChinessName="白俄罗斯",Tld=".by"},
            new() { Id = 3582678, ISO = "BZ", ISO3 = "BLZ", ISONumeric = 84, Fips = "BH", Continent = "NA", CurrencyCode = "BZD", CurrencyName = "Dollar", Phone = "501",  Name = "Belize" ,ChinessName="伯利兹",Tld=".bz"},
            new() { Id = 6251999, ISO = "CA", ISO3 = "CAN", ISONumeric = 124, Fips = "CA", Continent = "NA", CurrencyCode = "CAD", CurrencyName = "Dollar", Phone = "1",     Name = "Canada" ,ChinessName="加拿大",Tld=".ca"},
            new() { Id = 1547376, ISO = "CC", ISO3 = "CCK", ISONumeric = 166, Fips = "CK", Continent = "AS", CurrencyCode = "AUD", CurrencyName = "Dollar", Phone = "61",    Name = "Cocos Islands" ,ChinessName="科科斯（基林）群岛",Tld=".cc"},
            new() { Id = 203312, ISO = "CD", ISO3 = "COD", ISONumeric = 180, Fips = "CG", Continent = "AF", CurrencyCode = "CDF", CurrencyName = "Franc", Phone = "243",  Name = "Democratic Republic of the Congo" ,ChinessName="刚果（金）",Tld=".cd"},
            new() { Id = 239880, ISO = "CF", ISO3 = "CAF", ISONumeric = 140, Fips = "CT", Continent = "AF", CurrencyCode = "XAF", CurrencyName = "Franc", Phone = "236",  Name = "Central African Republic" ,ChinessName="中非",Tld=".cf"},
            new() { Id = 2260494, ISO = "CG", ISO3 = "COG", ISONumeric = 178, Fips = "CF", Continent = "AF", CurrencyCode = "XAF", CurrencyName = "Franc", Phone = "242",  Name = "Republic of the Congo" ,ChinessName="刚果（布）",Tld=".cg"},
            new() { Id = 2658434, ISO = "CH", ISO3 = "CHE", ISONumeric = 756, Fips = "SZ", Continent = "EU", CurrencyCode = "CHF", CurrencyName = "Franc", Phone = "41",    Name = "Switzerland" ,ChinessName="瑞士",Tld=".ch"},
            new() { Id = 2287781, ISO = "CI", ISO3 = "CIV", ISONumeric = 384, Fips = "IV", Continent = "AF", CurrencyCode = "XOF", CurrencyName = "Franc", Phone = "225",  Name = "Ivory Coast" ,ChinessName="科特迪瓦",Tld=".ci"},
            new() { Id = 1899402, ISO = "CK", ISO3 = "COK", ISONumeric = 184, Fips = "CW", Continent = "OC", CurrencyCode = "NZD", CurrencyName = "Dollar", Phone = "682", Name = "Cook Islands" ,ChinessName="库克群岛",Tld=".ck"},
            new() { Id = 3895114, ISO = "CL", ISO3 = "CHL", ISONumeric = 152, Fips = "CI", Continent = "SA", CurrencyCode = "CLP", CurrencyName = "Peso", Phone = "56",    Name = "Chile" ,ChinessName="智利",Tld=".cl"},
            new() { Id = 2233387, ISO = "CM", ISO3 = "CMR", ISONumeric = 120, Fips = "CM", Continent = "AF", CurrencyCode = "XAF", CurrencyName = "Franc", Phone = "237",  Name = "Cameroon" ,ChinessName="喀麦隆",Tld=".cm"},
            new() { Id = 1814991, ISO = "CN", ISO3 = "CHN", ISONumeric = 156, Fips = "CH", Continent = "AS", CurrencyCode = "CNY", CurrencyName = "Yuan Renminbi", Phone = "86",    Name = "China" ,ChinessName="中国",Tld=".cn"},
            new() { Id = 3686110, ISO = "CO", ISO3 = "COL", ISONumeric = 170, Fips = "CO", Continent = "SA", CurrencyCode = "COP", CurrencyName = "Peso", Phone = "57",    Name = "Colombia" ,ChinessName="哥伦比亚",Tld=".co"},
            new() { Id = 3624060, ISO = "CR", ISO3 = "CRI", ISONumeric = 188, Fips = "CS", Continent = "NA", CurrencyCode = "CRC", CurrencyName = "Colon", Phone = "506",  Name = "Costa Rica" ,ChinessName="哥斯达黎加",Tld=".cr"},
            new() { Id = 3562981, ISO = "CU", ISO3 = "CUB", ISONumeric = 192, Fips = "CU", Continent = "NA", CurrencyCode = "CUP", CurrencyName = "Peso", Phone = "53",     Name = "Cuba" ,ChinessName="古巴",Tld=".cu"},
            new() { Id = 3374766, ISO = "CV", ISO3 = "CPV", ISONumeric = 132, Fips = "CV", Continent = "AF", CurrencyCode = "CVE", CurrencyName = "Escudo", Phone = "238",  Name = "Cabo Verde" ,ChinessName="佛得角",Tld=".cv"},
            new() { Id = 7626836, ISO = "CW", ISO3 = "CUW", ISONumeric = 531, Fips = "UC", Continent = "NA", CurrencyCode = "ANG", CurrencyName = "Guilder", Phone = "599", Name = "Curacao" ,ChinessName="库拉索",Tld=".cw"},
            new() { Id = 2078138, ISO = "CX", ISO3 = "CXR", ISONumeric = 162, Fips = "KT", Continent = "OC", CurrencyCode = "AUD", CurrencyName = "Dollar", Phone = "61",    Name = "Christmas Island" ,ChinessName="圣诞岛",Tld=".cx"},
            new() { Id = 146669, ISO = "CY", ISO3 = "CYP", ISONumeric = 196, Fips = "CY", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "357",    Name = "Cyprus" ,ChinessName="塞浦路斯",Tld=".cy"},
            new() { Id = 3077311, ISO = "CZ", ISO3 = "CZE", ISONumeric = 203, Fips = "EZ", Continent = "EU", CurrencyCode = "CZK", CurrencyName = "Koruna", Phone = "420",   Name = "Czechia" ,ChinessName="捷克",Tld=".cz"},
            new() { Id = 2921044, ISO = "DE", ISO3 = "DEU", ISONumeric = 276, Fips = "GM", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "49",    Name = "Germany" ,ChinessName="德国",Tld=".de"},
            new() { Id = 223816, ISO = "DJ", ISO3 = "DJI", ISONumeric = 262, Fips = "DJ", Continent = "AF", CurrencyCode = "DJF", CurrencyName = "Franc", Phone = "253",  Name = "Djibouti" ,ChinessName="吉布提",Tld=".dj"},
            new() { Id = 2623032, ISO = "DK", ISO3 = "DNK", ISONumeric = 208, Fips = "DA", Continent = "EU", CurrencyCode = "DKK", CurrencyName = "Krone", Phone = "45",    Name = "Denmark" ,ChinessName="丹麦",Tld=".dk"},
            new() { Id = 3575830, ISO = "DM", ISO3 = "DMA", ISONumeric = 212, Fips = "DO", Continent = "NA", CurrencyCode = "XCD", CurrencyName = "Dollar", Phone = "+1-767", Name = "Dominica" ,ChinessName="多米尼克",Tld=".dm"},
            new() { Id = 3508796, ISO = "DO", ISO3 = "DOM", ISONumeric = 214, Fips = "DR", Continent = "NA", CurrencyCode = "DOP", CurrencyName = "Peso", Phone = "+1-809 and 1-829", Name = "Dominican Republic" ,ChinessName="多米尼加",Tld=".do"},
            new() { Id = 2589581, ISO = "DZ", ISO3 = "DZA", ISONumeric = 12, Fips = "AG", Continent = "AF", CurrencyCode = "DZD", CurrencyName = "Dinar", Phone = "213",  Name = "Algeria" ,ChinessName="阿尔及利亚",Tld=".dz"},
            new() { Id = 3658394, ISO = "EC", ISO3 = "ECU", ISONumeric = 218, Fips = "EC", Continent = "SA", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "593",  Name = "Ecuador" ,ChinessName="厄瓜多尔",Tld=".ec"},
            new() { Id = 453733, ISO = "EE", ISO3 = "EST", ISONumeric = 233, Fips = "EN", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "372",    Name = "Estonia" ,ChinessName="爱沙尼亚",Tld=".ee"},
            new() { Id = 357994, ISO = "EG", ISO3 = "EGY", ISONumeric = 818, Fips = "EG", Continent = "AF", CurrencyCode = "EGP", CurrencyName = "Pound", Phone = "20",     Name = "Egypt" ,ChinessName="埃及",Tld=".eg"},
            new() { Id = 2461445, ISO = "EH", ISO3 = "ESH", ISONumeric = 732, Fips = "WI", Continent = "AF", CurrencyCode = "MAD", CurrencyName = "Dirham", Phone = "212",   Name = "Western Sahara" ,ChinessName="阿拉伯撒哈拉民主共和国",Tld=".eh"},
            new() { Id = 338010, ISO = "ER", ISO3 = "ERI", ISONumeric = 232, Fips = "ER", Continent = "AF", CurrencyCode = "ERN", CurrencyName = "Nakfa", Phone = "291",   Name = "Eritrea" ,ChinessName="厄立特里亚",Tld=".er"},
            new() { Id = 2510769, ISO = "ES", ISO3 = "ESP", ISONumeric = 724, Fips = "SP", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "34",    Name = "Spain" ,ChinessName="西班牙",Tld=".es"},
            new() { Id = 337996, ISO = "ET", ISO3 = "ETH", ISONumeric = 231, Fips = "ET", Continent = "AF", CurrencyCode = "ETB", CurrencyName = "Birr", Phone = "251",    Name = "Ethiopia" ,ChinessName="埃塞俄比亚",Tld=".et"},
            new() { Id = 660013, ISO = "FI", ISO3 = "FIN", ISONumeric = 246, Fips = "FI", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "358",    Name = "Finland" ,ChinessName="芬兰",Tld=".fi"},
            new() { Id = 2205218, ISO = "FJ", ISO3 = "FJI", ISONumeric = 242, Fips = "FJ", Continent = "OC", CurrencyCode = "FJD", CurrencyName = "Dollar", Phone = "679",    Name = "Fiji" ,ChinessName="斐济",Tld=".fj"},
            new() { Id = 3474414, ISO = "FK", ISO3 = "FLK", ISONumeric = 238, Fips = "FK", Continent = "SA", CurrencyCode = "FKP", CurrencyName = "Pound", Phone = "500",   Name = "Falkland Islands" ,ChinessName="福克兰群岛",Tld=".fk"},
            new() { Id = 2081918, ISO = "FM", ISO3 = "FSM", ISONumeric = 583, Fips = "FM", Continent = "OC", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "691",   Name = "Micronesia" ,ChinessName="密克罗尼西亚联邦",Tld=".fm"},
            new() { Id = 2622320, ISO = "FO", ISO3 = "FRO", ISONumeric = 234, Fips = "FO", Continent = "EU", CurrencyCode = "DKK", CurrencyName = "Krone", Phone = "298",   Name = "Faroe Islands" ,ChinessName="法罗群岛",Tld=".fo"},
            new() { Id = 3017382, ISO = "FR", ISO3 = "FRA", ISONumeric = 250, Fips = "FR", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "33",     Name = "France" ,ChinessName="法国",Tld=".fr"},
            new() { Id = 2400553, ISO = "GA", ISO3 = "GAB", ISONumeric = 266, Fips = "GB", Continent = "AF", CurrencyCode = "XAF", CurrencyName = "Franc", Phone = "241",  Name = "Gabon" ,ChinessName="加蓬",Tld=".ga"},
            new() { Id = 2635167, ISO = "GB", ISO3 = "GBR", ISONumeric = 826, Fips = "UK", Continent = "EU", CurrencyCode = "GBP", CurrencyName = "Pound", Phone = "44",     Name = "United Kingdom" ,ChinessName="英国",Tld=".uk"},
            new() { Id = 3580239, ISO = "GD", ISO3 = "GRD", ISONumeric = 308, Fips = "GJ", Continent = "NA", CurrencyCode = "XCD", CurrencyName = "Dollar", Phone = "+1-473", Name = "Grenada" ,ChinessName="格林纳达",Tld=".gd"},
            new() { Id = 614540, ISO = "GE", ISO3 = "GEO", ISONumeric = 268, Fips = "GG", Continent = "AS", CurrencyCode = "GEL", CurrencyName = "Lari", Phone = "995",    Name = "Georgia" ,ChinessName="格鲁吉亚",Tld=".ge"},
            new() { Id = 3381670, ISO = "GF", ISO3 = "GUF", ISONumeric = 254, Fips = "FG", Continent = "SA", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "594",    Name = "French Guiana" ,ChinessName="法属圭亚那",Tld=".gf"},
            new() { Id = 3042362, ISO = "GG", ISO3 = "GGY", ISONumeric = 831, Fips = "GK", Continent = "EU", CurrencyCode = "GBP", CurrencyName = "Pound", Phone = "+44-1481", Name = "Guernsey" ,ChinessName="根西",Tld=".gg"},
            new() { Id = 2300660, ISO = "GH", ISO3 = "GHA", ISONumeric = 288, Fips = "GH", Continent = "AF", CurrencyCode = "GHS", CurrencyName = "Cedi", Phone = "233",    Name = "Ghana" ,ChinessName="加纳",Tld=".gh"},
            new() { Id = 2411586, ISO = "GI", ISO3 = "GIB", ISONumeric = 292, Fips = "GI", Continent = "EU", CurrencyCode = "GIP", CurrencyName = "Pound", Phone = "350",   Name = "Gibraltar" ,ChinessName="直布罗陀",Tld=".gi"},
            new() { Id = 3425505, ISO = "GL", ISO3 = "GRL", ISONumeric = 304, Fips = "GL", Continent = "NA", CurrencyCode = "DKK", CurrencyName = "Krone", Phone = "299",   Name = "Greenland" ,ChinessName="格陵兰",Tld=".gl"},
            new() { Id = 2413451, ISO = "GM", ISO3 = "GMB", ISONumeric = 270, Fips = "GA", Continent = "AF", CurrencyCode = "GMD", CurrencyName = "Dalasi", Phone = "220",   Name = "Gambia" ,ChinessName="冈比亚",Tld=".gm"},
            new() { Id = 2420477, ISO = "GN", ISO3 = "GIN", ISONumeric = 324, Fips = "GV", Continent = "AF", CurrencyCode = "GNF", CurrencyName = "Franc", Phone = "224",  Name = "Guinea" ,ChinessName="几内亚",Tld=".gn"},
            new() { Id = 3579143, ISO = "GP", ISO3 = "GLP", ISONumeric = 312, Fips = "GP", Continent = "NA", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "590",    Name = "Guadeloupe" ,ChinessName="瓜德罗普",Tld=".gp"},
            new() { Id = 2309096, ISO = "GQ", ISO3 = "GNQ", ISONumeric = 226, Fips = "EK", Continent = "AF", CurrencyCode = "XAF", CurrencyName = "Franc", Phone = "240",  Name = "Equatorial Guinea" ,ChinessName="赤道几内亚",Tld=".gq"},
            new() { Id = 390903, ISO = "GR", ISO3 = "GRC", ISONumeric = 300, Fips = "GR", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "30",    Name = "Greece" ,ChinessName="希腊",Tld=".gr"},
            new() { Id = 3474415, ISO = "GS", ISO3 = "SGS", ISONumeric = 239, Fips = "SX", Continent = "AN", CurrencyCode = "GBP", CurrencyName = "Pound", Phone = "",     Name = "South Georgia and the South Sandwich Islands" ,ChinessName="南乔治亚和南桑威奇群岛",Tld=".gs"},
            new() { Id = 3595528, ISO = "GT", ISO3 = "GTM", ISONumeric = 320, Fips = "GT", Continent = "NA", CurrencyCode = "GTQ", CurrencyName = "Quetzal", Phone = "502",  Name = "Guatemala" ,ChinessName="危地马拉",Tld=".gt"},
            new() { Id = 4043988, ISO = "GU", ISO3 = "GUM", ISONumeric = 316, Fips = "GQ", Continent = "OC", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "+1-671", Name = "Guam" ,ChinessName="关岛",Tld=".gu"},
            new() { Id = 2372248, ISO = "GW", ISO3 = "GNB", ISONumeric = 624, Fips = "PU", Continent = "AF", CurrencyCode = "XOF", CurrencyName = "Franc", Phone = "245",  Name = "Guinea-Bissau" ,ChinessName="几内亚比绍",Tld=".gw"},
            new() { Id = 3378535, ISO = "GY", ISO3 = "GUY", ISONumeric = 328, Fips = "GY", Continent = "SA", CurrencyCode = "GYD", CurrencyName = "Dollar", Phone = "592",  Name = "Guyana" ,ChinessName="圭亚那",Tld=".gy"},
            new() { Id = 1819730, ISO = "HK", ISO3 = "HKG", ISONumeric = 344, Fips = "HK", Continent = "AS", CurrencyCode = "HKD", CurrencyName = "Dollar", Phone = "852", Name = "Hong Kong" ,ChinessName="中国香港",Tld=".hk"},
            new() { Id = 1547314, ISO = "HM", ISO3 = "HMD", ISONumeric = 334, Fips = "HM", Continent = "AN", CurrencyCode = "AUD", CurrencyName = "Dollar", Phone = " ",    Name = "Heard Island and McDonald Islands" ,ChinessName="赫德岛和麦克唐纳群岛",Tld=".hm"},
            new() { Id = 3608932, ISO = "HN", ISO3 = "HND", ISONumeric = 340, Fips = "HO", Continent = "NA", CurrencyCode = "HNL", CurrencyName = "Lempira", Phone = "504",  Name = "Honduras" ,ChinessName="洪都拉斯",Tld=".hn"},
            new() { Id = 3202326, ISO = "HR", ISO3 = "HRV", ISONumeric = 191, Fips = "HR", Continent = "EU", CurrencyCode = "HRK", CurrencyName = "Kuna", Phone = "385",    Name = "Croatia" ,ChinessName="克罗地亚",Tld=".hr"},
            new() { Id = 3723988, ISO = "HT", ISO3 = "HTI", ISONumeric = 332, Fips = "HA", Continent = "NA", CurrencyCode = "HTG", CurrencyName = "Gourde", Phone = "509",  Name = "Haiti" ,ChinessName="海地",Tld=".ht"},
            new() { Id = 719819, ISO = "HU", ISO3 = "HUN", ISONumeric = 348, Fips = "HU", Continent = "EU", CurrencyCode = "HUF", CurrencyName = "Forint", Phone = "36",    Name = "Hungary" ,ChinessName="匈牙利",Tld=".hu"},
            new() { Id = 1643084, ISO = "ID", ISO3 = "IDN", ISONumeric = 360, Fips = "ID", Continent = "AS", CurrencyCode = "IDR", CurrencyName = "Rupiah", Phone = "62",    Name = "Indonesia" ,ChinessName="印尼",Tld=".id"},
            new() { Id = 2963597, ISO = "IE", ISO3 = "IRL", ISONumeric = 372, Fips = "EI", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "353",    Name = "Ireland" ,ChinessName="爱尔兰",Tld=".ie"},
            new() { Id = 294640, ISO = "IL", ISO3 = "ISR", ISONumeric = 376, Fips = "IS", Continent = "AS", CurrencyCode = "ILS", CurrencyName = "Shekel", Phone = "972",   Name = "Israel" ,ChinessName="以色列",Tld=".il"},
            new() { Id = 3042225, ISO = "IM", ISO3 = "IMN", ISONumeric = 833, Fips = "IM", Continent = "EU", CurrencyCode = "GBP", CurrencyName = "Pound", Phone = "+44-1624", Name = "Isle of Man" ,ChinessName="马恩岛",Tld=".im"},
            new() { Id = 1269750, ISO = "IN", ISO3 = "IND", ISONumeric = 356, Fips = "IN", Continent = "AS", CurrencyCode = "INR", CurrencyName = "Rupee", Phone = "91",    Name = "India" ,ChinessName="印度",Tld=".in"},
            new() { Id = 1282588, ISO = "IO", ISO3 = "IOT", ISONumeric = 86, Fips = "IO", Continent = "AS", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "246",   Name = "British Indian Ocean Territory" ,ChinessName="英属印度洋领地",Tld=".io"},
            new() { Id = 99237, ISO = "IQ", ISO3 = "IRQ", ISONumeric = 368, Fips = "IZ", Continent = "AS", CurrencyCode = "IQD", CurrencyName = "Dinar", Phone = "964",   Name = "Iraq" ,ChinessName="伊拉克",Tld=".iq"},
            new() { Id = 130758, ISO = "IR", ISO3 = "IRN", ISONumeric = 364, Fips = "IR", Continent = "AS", CurrencyCode = "IRR", CurrencyName = "Rial", Phone = "98",    Name = "Iran" ,ChinessName="伊朗",Tld=".ir"},
            new() { Id = 2629691, ISO = "IS", ISO3 = "ISL", ISONumeric = 352, Fips = "IC", Continent = "EU", CurrencyCode = "ISK", CurrencyName = "Krona", Phone = "354",   Name = "Iceland" ,ChinessName="冰岛",Tld=".is"},
            new() { Id = 3175395, ISO = "IT", ISO3 = "ITA", ISONumeric = 380, Fips = "IT", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "39",     Name = "Italy" ,ChinessName="意大利",Tld=".it"},
            new() { Id = 3042142, ISO = "JE", ISO3 = "JEY", ISONumeric = 832, Fips = "JE", Continent = "EU", CurrencyCode = "GBP", CurrencyName = "Pound", Phone = "+44-1534", Name = "Jersey" ,ChinessName="泽西",Tld=".je"},
            new() { Id = 3489940, ISO = "JM", ISO3 = "JAM", ISONumeric = 388, Fips = "JM", Continent = "NA", CurrencyCode = "JMD", CurrencyName = "Dollar", Phone = "+1-876", Name = "Jamaica" ,ChinessName="牙买加",Tld=".jm"},
            new() { Id = 248816, ISO = "JO", ISO3 = "JOR", ISONumeric = 400, Fips = "JO", Continent = "AS", CurrencyCode = "JOD", CurrencyName = "Dinar", Phone = "962",    Name = "Jordan" ,ChinessName="约旦",Tld=".jo"},
            new() { Id = 1861060, ISO = "JP", ISO3 = "JPN", ISONumeric = 392, Fips = "JA", Continent = "AS", CurrencyCode = "JPY", CurrencyName = "Yen", Phone = "81",    Name = "Japan" ,ChinessName="日本",Tld=".jp"},
            new() { Id = 192950, ISO = "KE", ISO3 = "KEN", ISONumeric = 404, Fips = "KE", Continent = "AF", CurrencyCode = "KES", CurrencyName = "Shilling", Phone = "254",   Name = "Kenya" ,ChinessName="肯尼亚",Tld=".ke"},
            new() { Id = 1527747, ISO = "KG", ISO3 = "KGZ", ISONumeric = 417, Fips = "KG", Continent = "AS", CurrencyCode = "KGS", CurrencyName = "Som", Phone = "996",     Name = "Kyrgyzstan" ,ChinessName="吉尔吉斯斯坦",Tld=".kg"},
            new() { Id = 1831722, ISO = "KH", ISO3 = "KHM", ISONumeric = 116, Fips = "CB", Continent = "AS", CurrencyCode = "KHR", CurrencyName = "Riels", Phone = "855",    Name = "Cambodia" ,ChinessName="柬埔寨",Tld=".kh"},
            new() { Id = 4030945, ISO = "KI", ISO3 = "KIR", ISONumeric = 296, Fips = "KR", Continent = "OC", CurrencyCode = "AUD", CurrencyName = "Dollar", Phone = "686",    Name = "Kiribati" ,ChinessName="基里巴斯",Tld=".ki"},
            new() { Id = 921929, ISO = "KM", ISO3 = "COM", ISONumeric = 174, Fips = "CN", Continent = "AF", CurrencyCode = "KMF", CurrencyName = "Franc", Phone = "269",   Name = "Comoros" ,ChinessName="科摩罗",Tld=".km"},
            new() { Id = 3575174, ISO = "KN", ISO3 = "KNA", ISONumeric = 659, Fips = "SC", Continent = "NA", CurrencyCode = "XCD", CurrencyName = "Dollar", Phone = "+1-869", Name = "Saint Kitts and Nevis" ,ChinessName="圣基茨和尼维斯",Tld=".kn"},
            new() { Id = 1873107, ISO = "KP", ISO3 = "PRK", ISONumeric = 408, Fips = "KN", Continent = "AS", CurrencyCode = "KPW", CurrencyName = "Won", Phone = "850",   Name = "North Korea" ,ChinessName="朝鲜",Tld=".kp"},
            new() { Id = 1835841, ISO = "KR", ISO3 = "KOR", ISONumeric = 410, Fips = "KS", Continent = "AS", CurrencyCode = "KRW", CurrencyName = "Won", Phone = "82",     Name = "South Korea" ,ChinessName="韩国",Tld=".kr"},
            new() { Id = 831053, ISO = "XK", ISO3 = "XKX", ISONumeric = 0, Fips = "KV", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "",     Name = "Kosovo" ,ChinessName="科索沃",Tld=""},
            new() { Id = 285570, ISO = "KW", ISO3 = "KWT", ISONumeric = 414, Fips = "KU", Continent = "AS", CurrencyCode = "KWD", CurrencyName = "Dinar", Phone = "965",   Name = "Kuwait" ,ChinessName="科威特",Tld=".kw"},
            new() { Id = 3580718, ISO = "KY", ISO3 = "CYM", ISONumeric = 136, Fips = "CJ", Continent = "NA", CurrencyCode = "KYD", CurrencyName = "Dollar", Phone = "+1-345", Name = "Cayman Islands" ,ChinessName="开曼群岛",Tld=".ky"},
            new() { Id = 1522867, ISO = "KZ", ISO3 = "KAZ", ISONumeric = 398, Fips = "KZ", Continent = "AS", CurrencyCode = "KZT", CurrencyName = "Tenge", Phone = "7",      Name = "Kazakhstan" ,ChinessName="哈萨克斯坦",Tld=".kz"},
            new() { Id = 1655842, ISO = "LA", ISO3 = "LAO", ISONumeric = 418, Fips = "LA", Continent = "AS", CurrencyCode = "LAK", CurrencyName = "Kip", Phone = "856",     Name = "Laos" ,ChinessName="老挝",Tld=".la"},
            new() { Id = 272103, ISO = "LB", ISO3 = "LBN", ISONumeric = 422, Fips = "LE", Continent = "AS", CurrencyCode = "LBP", CurrencyName = "Pound", Phone = "961",   Name = "Lebanon" ,ChinessName="黎巴嫩",Tld=".lb"},
            new() { Id = 3576468, ISO = "LC", ISO3 = "LCA", ISONumeric = 662, Fips = "ST", Continent = "NA", CurrencyCode = "XCD", CurrencyName = "Dollar", Phone = "+1-758", Name = "Saint Lucia" ,ChinessName="圣卢西亚",Tld=".lc"},
            new() { Id = 3042058, ISO = "LI", ISO3 = "LIE", ISONumeric = 438, Fips = "LS", Continent = "EU", CurrencyCode = "CHF", CurrencyName = "Franc", Phone = "423",   Name = "Liechtenstein" ,ChinessName="列支敦士登",Tld=".li"},
            new() { Id = 1227603, ISO = "LK", ISO3 = "LKA", ISONumeric = 144, Fips = "CE", Continent = "AS", CurrencyCode = "LKR", CurrencyName = "Rupee", Phone = "94",    Name = "Sri Lanka" ,ChinessName="斯里兰卡",Tld=".lk"},
            new() { Id = 2275384, ISO = "LR", ISO3 = "LBR", ISONumeric = 430, Fips = "LI", Continent = "AF", CurrencyCode = "LRD", CurrencyName = "Dollar", Phone = "231",  Name = "Liberia" ,ChinessName="利比里亚",Tld=".lr"},
            new() { Id = 932692, ISO = "LS", ISO3 = "LSO", ISONumeric = 426, Fips = "LT", Continent = "AF", CurrencyCode = "LSL", CurrencyName = "Loti", Phone = "266",    Name = "Lesotho" ,ChinessName="莱索托",Tld=".ls"},
            new() { Id = 597427, ISO = "LT", ISO3 = "LTU", ISONumeric = 440, Fips = "LH", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "370",    Name = "Lithuania" ,ChinessName="立陶宛",Tld=".lt"},
            new() { Id = 2960313, ISO = "LU", ISO3 = "LUX", ISONumeric = 442, Fips = "LU", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "352",    Name = "Luxembourg" ,ChinessName="卢森堡",Tld=".lu"},
            new() { Id = 458258, ISO = "LV", ISO3 = "LVA", ISONumeric = 428, Fips = "LG", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "371",    Name = "Latvia" ,ChinessName="拉脱维亚",Tld=".lv"},
            new() { Id = 2215636, ISO = "LY", ISO3 = "LBY", ISONumeric = 434, Fips = "LY", Continent = "AF", CurrencyCode = "LYD", CurrencyName = "Dinar", Phone = "218",   Name = "Libya" ,ChinessName="利比亚",Tld=".ly"},
            new() { Id = 2542007, ISO = "MA", ISO3 = "MAR", ISONumeric = 504, Fips = "MO", Continent = "AF", CurrencyCode = "MAD", CurrencyName = "Dirham", Phone = "212",  Name = "Morocco" ,ChinessName="摩洛哥",Tld=".ma"},
            new() { Id = 2993457, ISO = "MC", ISO3 = "MCO", ISONumeric = 492, Fips = "MN", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "377",    Name = "Monaco" ,ChinessName="摩纳哥",Tld=".mc"},
            new() { Id = 617790, ISO = "MD", ISO3 = "MDA", ISONumeric = 498, Fips = "MD", Continent = "EU", CurrencyCode = "MDL", CurrencyName = "Leu", Phone = "373",     Name = "Moldova" ,ChinessName="摩尔多瓦",Tld=".md"},
            new() { Id = 3194884, ISO = "ME", ISO3 = "MNE", ISONumeric = 499, Fips = "MJ", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "382",    Name = "Montenegro" ,ChinessName="黑山",Tld=".me"},
            new() { Id = 3578421, ISO = "MF", ISO3 = "MAF", ISONumeric = 663, Fips = "RN", Continent = "NA", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "590",   Name = "Saint Martin" ,ChinessName="法属圣马丁",Tld=".gp"},
            new() { Id = 1062947, ISO = "MG", ISO3 = "MDG", ISONumeric = 450, Fips = "MA", Continent = "AF", CurrencyCode = "MGA", CurrencyName = "Ariary", Phone = "261",  Name = "Madagascar" ,ChinessName="马达加斯加",Tld=".mg"},
            new() { Id = 2080185, ISO = "MH", ISO3 = "MHL", ISONumeric = 584, Fips = "RM", Continent = "OC", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "692",   Name = "Marshall Islands" ,ChinessName="马绍尔群岛",Tld=".mh"},
            new() { Id = 718075, ISO = "MK", ISO3 = "MKD", ISONumeric = 807, Fips = "MK", Continent = "EU", CurrencyCode = "MKD", CurrencyName = "Denar", Phone = "389",   Name = "North Macedonia" ,ChinessName="北马其顿",Tld=".mk"},
            new() { Id = 2453866, ISO = "ML", ISO3 = "MLI", ISONumeric = 466, Fips = "ML", Continent = "AF", CurrencyCode = "XOF", CurrencyName = "Franc", Phone = "223",  Name = "Mali" ,ChinessName="马里",Tld=".ml"},
            new() { Id = 1327865, ISO = "MM", ISO3 = "MMR", ISONumeric = 104, Fips = "BM", Continent = "AS", CurrencyCode = "MMK", CurrencyName = "Kyat", Phone = "95",   Name = "Myanmar" ,ChinessName="缅甸",Tld=".mm"},
            new() { Id = 2029969, ISO = "MN", ISO3 = "MNG", ISONumeric = 496, Fips = "MG", Continent = "AS", CurrencyCode = "MNT", CurrencyName = "Tugrik", Phone = "976",  Name = "Mongolia" ,ChinessName="蒙古",Tld=".mn"},
            new() { Id = 1821275, ISO = "MO", ISO3 = "MAC", ISONumeric = 446, Fips = "MC", Continent = "AS", CurrencyCode = "MOP", CurrencyName = "Pataca", Phone = "853",  Name = "Macao" ,ChinessName="中国澳门",Tld=".mo"},
            new() { Id = 4041468, ISO = "MP", ISO3 = "MNP", ISONumeric = 580, Fips = "CQ", Continent = "OC", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "+1-670", Name = "Northern Mariana Islands" ,ChinessName="北马里亚纳群岛",Tld=".mp"},
            new() { Id = 3570311, ISO = "MQ", ISO3 = "MTQ", ISONumeric = 474, Fips = "MB", Continent = "NA", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "596",   Name = "Martinique" ,ChinessName="马提尼克",Tld=".mq"},
            new() { Id = 2378080, ISO = "MR", ISO3 = "MRT", ISONumeric = 478, Fips = "MR", Continent = "AF", CurrencyCode = "MRU", CurrencyName = "Ouguiya", Phone = "222",  Name = "Mauritania" ,ChinessName="毛里塔尼亚",Tld=".mr"},
            new() { Id = 3578097, ISO = "MS", ISO3 = "MSR", ISONumeric = 500, Fips = "MH", Continent = "NA", CurrencyCode = "XCD", CurrencyName = "Dollar", Phone = "+1-664", Name = "Montserrat" ,ChinessName="蒙特塞拉特",Tld=".ms"},
            new() { Id = 2562770, ISO = "MT", ISO3 = "MLT", ISONumeric = 470, Fips = "MT", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "356",   Name = "Malta" ,ChinessName="马耳他",Tld=".mt"},
            new() { Id = 934292, ISO = "MU", ISO3 = "MUS", ISONumeric = 480, Fips = "MP", Continent = "AF", CurrencyCode = "MUR", CurrencyName = "Rupee", Phone = "230",  Name = "Mauritius" ,ChinessName="毛里求斯",Tld=".mu"},
            new() { Id = 1282028, ISO = "MV", ISO3 = "MDV", ISONumeric = 462, Fips = "MV", Continent = "AS", CurrencyCode = "MVR", CurrencyName = "Rufiyaa", Phone = "960",  Name = "Maldives" ,ChinessName="马尔代夫",Tld=".mv"},
            new() { Id = 927384, ISO = "MW", ISO3 = "MWI", ISONumeric = 454, Fips = "MI", Continent = "AF", CurrencyCode = "MWK", CurrencyName = "Kwacha", Phone = "265",   Name = "Malawi" ,ChinessName="马拉维",Tld=".mw"},
            new() { Id = 3996063, ISO = "MX", ISO3 = "MEX", ISONumeric = 484, Fips = "MX", Continent = "NA", CurrencyCode = "MXN", CurrencyName = "Peso", Phone = "52",     Name = "Mexico" ,ChinessName="墨西哥",Tld=".mx"},
            new() { Id = 1733045, ISO = "MY", ISO3 = "MYS", ISONumeric = 458, Fips = "MY", Continent = "AS", CurrencyCode = "MYR", CurrencyName = "Ringgit", Phone = "60",   Name = "Malaysia" ,ChinessName="马来西亚",Tld=".my"},
            new() { Id = 1036973, ISO = "MZ", ISO3 = "MOZ", ISONumeric = 508, Fips = "MZ", Continent = "AF", CurrencyCode = "MZN", CurrencyName = "Metical", Phone = "258",  Name = "Mozambique" ,ChinessName="莫桑比克",Tld=".mz"},
            new() { Id = 3355338, ISO = "NA", ISO3 = "NAM", ISONumeric = 516, Fips = "WA", Continent = "AF", CurrencyCode = "NAD", CurrencyName = "Dollar", Phone = "264",  Name = "Namibia" ,ChinessName="纳米比亚",Tld=".na"},
            new() { Id = 2139685, ISO = "NC", ISO3 = "NCL", ISONumeric = 540, Fips = "NC", Continent = "OC", CurrencyCode = "XPF", CurrencyName = "Franc", Phone = "687",  Name = "New Caledonia" ,ChinessName="新喀里多尼亚",Tld=".nc"},
            new() { Id = 2440476, ISO = "NE", ISO3 = "NER", ISONumeric = 562, Fips = "NG", Continent = "AF", CurrencyCode = "XOF", CurrencyName = "Franc", Phone = "227",  Name = "Niger" ,ChinessName="尼日尔",Tld=".ne"},
            new() { Id = 2155115, ISO = "NF", ISO3 = "NFK", ISONumeric = 574, Fips = "NF", Continent = "OC", CurrencyCode = "AUD", CurrencyName = "Dollar", Phone = "672",  Name = "Norfolk Island" ,ChinessName="诺福克岛",Tld=".nf"},
            new() { Id = 2328926, ISO = "NG", ISO3 = "NGA", ISONumeric = 566, Fips = "NI", Continent = "AF", CurrencyCode = "NGN", CurrencyName = "Naira", Phone = "234",   Name = "Nigeria" ,ChinessName="尼日利亚",Tld=".ng"},
            new() { Id = 3617476, ISO = "NI", ISO3 = "NIC", ISONumeric = 558, Fips = "NU", Continent = "NA", CurrencyCode = "NIO", CurrencyName = "Cordoba", Phone = "505",  Name = "Nicaragua" ,ChinessName="尼加拉瓜",Tld=".ni"},
            new() { Id = 2750405, ISO = "NL", ISO3 = "NLD", ISONumeric = 528, Fips = "NL", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "31",     Name = "Netherlands" ,ChinessName="荷兰",Tld=".nl"},
            new() { Id = 3144096, ISO = "NO", ISO3 = "NOR", ISONumeric = 578, Fips = "NO", Continent = "EU", CurrencyCode = "NOK", CurrencyName = "Krone", Phone = "47",     Name = "Norway" ,ChinessName="挪威",Tld=".no"},
            new() { Id = 1282988, ISO = "NP", ISO3 = "NPL", ISONumeric = 524, Fips = "NP", Continent = "AS", CurrencyCode = "NPR", CurrencyName = "Rupee", Phone = "977",   Name = "Nepal" ,ChinessName="尼泊尔",Tld=".np"},
            new() { Id = 2110425, ISO = "NR", ISO3 = "NRU", ISONumeric = 520, Fips = "NR", Continent = "OC", CurrencyCode = "AUD", CurrencyName = "Dollar", Phone = "674",  Name = "Nauru" ,ChinessName="瑙鲁",Tld=".nr"},
            new() { Id = 4036232, ISO = "NU", ISO3 = "NIU", ISONumeric = 570, Fips = "NE", Continent = "OC", CurrencyCode = "NZD", CurrencyName = "Dollar", Phone = "683",  Name = "Niue" ,ChinessName="纽埃",Tld=".nu"},
            new() { Id = 2186224, ISO = "NZ", ISO3 = "NZL", ISONumeric = 554, Fips = "NZ", Continent = "OC", CurrencyCode = "NZD", CurrencyName = "Dollar", Phone = "64",    Name = "New Zealand" ,ChinessName="新西兰",Tld=".nz"},
            new() { Id = 286963, ISO = "OM", ISO3 = "OMN", ISONumeric = 512, Fips = "MU", Continent = "AS", CurrencyCode = "OMR", CurrencyName = "Rial", Phone = "968",    Name = "Oman" ,ChinessName="阿曼",Tld=".om"},
            new() { Id = 3703430, ISO = "PA", ISO3 = "PAN", ISONumeric = 591, Fips = "PM", Continent = "NA", CurrencyCode = "PAB", CurrencyName = "Balboa", Phone = "507", Name = "Panama" ,ChinessName="巴拿马",Tld=".pa"},
            new() { Id = 3932488, ISO = "PE", ISO3 = "PER", ISONumeric = 604, Fips = "PE", Continent = "SA", CurrencyCode = "PEN", CurrencyName = "Sol", Phone = "51",     Name = "Peru" ,ChinessName="秘鲁",Tld=".pe"},
            new() { Id = 4030656, ISO = "PF", ISO3 = "PYF", ISONumeric = 258, Fips = "FP", Continent = "OC", CurrencyCode = "XPF", CurrencyName = "Franc", Phone = "689",  Name = "French Polynesia" ,ChinessName="法属波利尼西亚",Tld=".pf"},
            new() { Id = 2088628, ISO = "PG", ISO3 = "PNG", ISONumeric = 598, Fips = "PP", Continent = "OC", CurrencyCode = "PGK", CurrencyName = "Kina", Phone = "675",    Name = "Papua New Guinea" ,ChinessName="巴布亚新几内亚",Tld=".pg"},
            new() { Id = 1694008, ISO = "PH", ISO3 = "PHL", ISONumeric = 608, Fips = "RP", Continent = "AS", CurrencyCode = "PHP", CurrencyName = "Peso", Phone = "63",     Name = "Philippines" ,ChinessName="菲律宾",Tld=".ph"},
            new() { Id = 1168579, ISO = "PK", ISO3 = "PAK", ISONumeric = 586, Fips = "PK", Continent = "AS", CurrencyCode = "PKR", CurrencyName = "Rupee", Phone = "92",    Name = "Pakistan" ,ChinessName="巴基斯坦",Tld=".pk"},
            new() { Id = 798544, ISO = "PL", ISO3 = "POL", ISONumeric = 616, Fips = "PL", Continent = "EU", CurrencyCode = "PLN", CurrencyName = "Zloty", Phone = "48",     Name = "Poland" ,ChinessName="波兰",Tld=".pl"},
            new() { Id = 3424932, ISO = "PM", ISO3 = "SPM", ISONumeric = 666, Fips = "SB", Continent = "NA", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "508",  Name = "Saint Pierre and Miquelon" ,ChinessName="圣皮埃尔和密克隆",Tld=".pm"},
            new() { Id = 4030699, ISO = "PN", ISO3 = "PCN", ISONumeric = 612, Fips = "PC", Continent = "OC", CurrencyCode = "NZD", CurrencyName = "Dollar", Phone = "870",  Name = "Pitcairn" ,ChinessName="皮特凯恩群岛",Tld=".pn"},
            new() { Id = 4566966, ISO = "PR", ISO3 = "PRI", ISONumeric = 630, Fips = "RQ", Continent = "NA", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "+1-787 and 1-939", Name = "Puerto Rico" ,ChinessName="波多黎各",Tld=".pr"},
            new() { Id = 6254930, ISO = "PS", ISO3 = "PSE", ISONumeric = 275, Fips = "WE", Continent = "AS", CurrencyCode = "ILS", CurrencyName = "Shekel", Phone = "970", Name = "Palestinian Territory" ,ChinessName="巴勒斯坦",Tld=".ps"},
            new() { Id = 2264397, ISO = "PT", ISO3 = "PRT", ISONumeric = 620, Fips = "PO", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "351",    Name = "Portugal" ,ChinessName="葡萄牙",Tld=".pt"},
            new() { Id = 1559582, ISO = "PW", ISO3 = "PLW", ISONumeric = 585, Fips = "PS", Continent = "OC", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "680",   Name = "Palau" ,ChinessName="帕劳",Tld=".pw"},
            new() { Id = 3437598, ISO = "PY", ISO3 = "PRY", ISONumeric = 600, Fips = "PA", Continent = "SA", CurrencyCode = "PYG", CurrencyName = "Guarani", Phone = "595",  Name = "Paraguay" ,ChinessName="巴拉圭",Tld=".py"},
            new() { Id = 289688, ISO = "QA", ISO3 = "QAT", ISONumeric = 634, Fips = "QA", Continent = "AS", CurrencyCode = "QAR", CurrencyName = "Rial", Phone = "974",    Name = "Qatar" ,ChinessName="卡塔尔",Tld=".qa"},
            new() { Id = 935317, ISO = "RE", ISO3 = "REU", ISONumeric = 638, Fips = "RE", Continent = "AF", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "262",    Name = "Reunion" ,ChinessName="留尼汪",Tld=".re"},
            new() { Id = 798549, ISO = "RO", ISO3 = "ROU", ISONumeric = 642, Fips = "RO", Continent = "EU", CurrencyCode = "RON", CurrencyName = "Leu", Phone = "40",     Name = "Romania" ,ChinessName="罗马尼亚",Tld=".ro"},
            new() { Id = 6290252, ISO = "RS", ISO3 = "SRB", ISONumeric = 688, Fips = "RI", Continent = "EU", CurrencyCode = "RSD", CurrencyName = "Dinar", Phone = "381",   Name = "Serbia" ,ChinessName="塞尔维亚",Tld=".rs"},
            new() { Id = 2017370, ISO = "RU", ISO3 = "RUS", ISONumeric = 643, Fips = "RS", Continent = "EU", CurrencyCode = "RUB", CurrencyName = "Ruble", Phone = "7",     Name = "Russia" ,ChinessName="俄罗斯",Tld=".ru"},
            new() { Id = 49518, ISO = "RW", ISO3 = "RWA", ISONumeric = 646, Fips = "RW", Continent = "AF", CurrencyCode = "RWF", CurrencyName = "Franc", Phone = "250",  Name = "Rwanda" ,ChinessName="卢旺达",Tld=".rw"},
            new() { Id = 102358, ISO = "SA", ISO3 = "SAU", ISONumeric = 682, Fips = "SA", Continent = "AS", CurrencyCode = "SAR", CurrencyName = "Rial", Phone = "966",   Name = "Saudi Arabia" ,ChinessName="沙特阿拉伯",Tld=".sa"},
            new() { Id = 2103350, ISO = "SB", ISO3 = "SLB", ISONumeric = 90, Fips = "BP", Continent = "OC", CurrencyCode = "SBD", CurrencyName = "Dollar", Phone = "677",  Name = "Solomon Islands" ,ChinessName="所罗门群岛",Tld=".sb"},
            new() { Id = 241170, ISO = "SC", ISO3 = "SYC", ISONumeric = 690, Fips = "SE", Continent = "AF", CurrencyCode = "SCR", CurrencyName = "Rupee", Phone = "248",  Name = "Seychelles" ,ChinessName="塞舌尔",Tld=".sc"},
            new() { Id = 366755, ISO = "SD", ISO3 = "SDN", ISONumeric = 729, Fips = "SU", Continent = "AF", CurrencyCode = "SDG", CurrencyName = "Pound", Phone = "249",   Name = "Sudan" ,ChinessName="苏丹",Tld=".sd"},
            new() { Id = 7909807, ISO = "SS", ISO3 = "SSD", ISONumeric = 728, Fips = "OD", Continent = "AF", CurrencyCode = "SSP", CurrencyName = "Pound", Phone = "211",  Name = "South Sudan" ,ChinessName="南苏丹",Tld=".ss"},
            new() { Id = 2661886, ISO = "SE", ISO3 = "SWE", ISONumeric = 752, Fips = "SW", Continent = "EU", CurrencyCode = "SEK", CurrencyName = "Krona", Phone = "46",     Name = "Sweden" ,ChinessName="瑞典",Tld=".se"},
            new() { Id = 1880251, ISO = "SG", ISO3 = "SGP", ISONumeric = 702, Fips = "SN", Continent = "AS", CurrencyCode = "SGD", CurrencyName = "Dollar", Phone = "65",    Name = "Singapore" ,ChinessName="新加坡",Tld=".sg"},
            new() { Id = 3370751, ISO = "SH", ISO3 = "SHN", ISONumeric = 654, Fips = "SH", Continent = "AF", CurrencyCode = "SHP", CurrencyName = "Pound", Phone = "290",   Name = "Saint Helena" ,ChinessName="圣赫勒拿、阿森松和特里斯坦-达库尼亚",Tld=".sh"},
            new() { Id = 3190538, ISO = "SI", ISO3 = "SVN", ISONumeric = 705, Fips = "SI", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "386",    Name = "Slovenia" ,ChinessName="斯洛文尼亚",Tld=".si"},
            new() { Id = 607072, ISO = "SJ", ISO3 = "SJM", ISONumeric = 744, Fips = "SV", Continent = "EU", CurrencyCode = "NOK", CurrencyName = "Krone", Phone = "47",     Name = "Svalbard and Jan Mayen" ,ChinessName="斯瓦尔巴和扬马延",Tld=".sj"},
            new() { Id = 3057568, ISO = "SK", ISO3 = "SVK", ISONumeric = 703, Fips = "LO", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "421",    Name = "Slovakia" ,ChinessName="斯洛伐克",Tld=".sk"},
            new() { Id = 2403846, ISO = "SL", ISO3 = "SLE", ISONumeric = 694, Fips = "SL", Continent = "AF", CurrencyCode = "SLL", CurrencyName = "Leone", Phone = "232",  Name = "Sierra Leone" ,ChinessName="塞拉利昂",Tld=".sl"},
            new() { Id = 3168068, ISO = "SM", ISO3 = "SMR", ISONumeric = 674, Fips = "SM", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "378",    Name = "San Marino" ,ChinessName="圣马力诺",Tld=".sm"},
            new() { Id = 2245662, ISO = "SN", ISO3 = "SEN", ISONumeric = 686, Fips = "SG", Continent = "AF", CurrencyCode = "XOF", CurrencyName = "Franc", Phone = "221",  Name = "Senegal" ,ChinessName="塞内加尔",Tld=".sn"},
            new() { Id = 51537, ISO = "SO", ISO3 = "SOM", ISONumeric = 706, Fips = "SO", Continent = "AF", CurrencyCode = "SOS", CurrencyName = "Shilling", Phone = "252",  Name = "Somalia" ,ChinessName="索马里",Tld=".so"},
            new() { Id = 3382998, ISO = "SR", ISO3 = "SUR", ISONumeric = 740, Fips = "NS", Continent = "SA", CurrencyCode = "SRD", CurrencyName = "Dollar", Phone = "597",  Name = "Suriname" ,ChinessName="苏里南",Tld=".sr"},
            new() { Id = 2410758, ISO = "ST", ISO3 = "STP", ISONumeric = 678, Fips = "TP", Continent = "AF", CurrencyCode = "STN", CurrencyName = "Dobra", Phone = "239",  Name = "Sao Tome and Principe" ,ChinessName="圣多美和普林西比",Tld=".st"},
            new() { Id = 3585968, ISO = "SV", ISO3 = "SLV", ISONumeric = 222, Fips = "ES", Continent = "NA", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "503",  Name = "El Salvador" ,ChinessName="萨尔瓦多",Tld=".sv"},
            new() { Id = 7609695, ISO = "SX", ISO3 = "SXM", ISONumeric = 534, Fips = "NN", Continent = "NA", CurrencyCode = "ANG", CurrencyName = "Guilder", Phone = "599", Name = "Sint Maarten" ,ChinessName="荷属圣马丁",Tld=".sx"},
            new() { Id = 163843, ISO = "SY", ISO3 = "SYR", ISONumeric = 760, Fips = "SY", Continent = "AS", CurrencyCode = "SYP", CurrencyName = "Pound", Phone = "963",   Name = "Syria" ,ChinessName="叙利亚",Tld=".sy"},
            new() { Id = 934841, ISO = "SZ", ISO3 = "SWZ", ISONumeric = 748, Fips = "WZ", Continent = "AF", CurrencyCode = "SZL", CurrencyName = "Lilangeni", Phone = "268", Name = "Eswatini" ,ChinessName="斯威士兰",Tld=".sz"},
            new() { Id = 3576916, ISO = "TC", ISO3 = "TCA", ISONumeric = 796, Fips = "TK", Continent = "NA", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "+1-649", Name = "Turks and Caicos Islands" ,ChinessName="特克斯和凯科斯群岛",Tld=".tc"},
            new() { Id = 2434508, ISO = "TD", ISO3 = "TCD", ISONumeric = 148, Fips = "CD", Continent = "AF", CurrencyCode = "XAF", CurrencyName = "Franc", Phone = "235",  Name = "Chad" ,ChinessName="乍得",Tld=".td"},
            new() { Id = 1546748, ISO = "TF", ISO3 = "ATF", ISONumeric = 260, Fips = "FS", Continent = "AN", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "",     Name = "French Southern Territories" ,ChinessName="法属南部领地",Tld=".tf"},
            new() { Id = 2363686, ISO = "TG", ISO3 = "TGO", ISONumeric = 768, Fips = "TO", Continent = "AF", CurrencyCode = "XOF", CurrencyName = "Franc", Phone = "228",  Name = "Togo" ,ChinessName="多哥",Tld=".tg"},
            new() { Id = 1605651, ISO = "TH", ISO3 = "THA", ISONumeric = 764, Fips = "TH", Continent = "AS", CurrencyCode = "THB", CurrencyName = "Baht", Phone = "66",     Name = "Thailand" ,ChinessName="泰国",Tld=".th"},
            new() { Id = 1220409, ISO = "TJ", ISO3 = "TJK", ISONumeric = 762, Fips = "TI", Continent = "AS", CurrencyCode = "TJS", CurrencyName = "Somoni", Phone = "992",   Name = "Tajikistan" ,ChinessName="塔吉克斯坦",Tld=".tj"},
            new() { Id = 4031074, ISO = "TK", ISO3 = "TKL", ISONumeric = 772, Fips = "TL", Continent = "OC", CurrencyCode = "NZD", CurrencyName = "Dollar", Phone = "690",   Name = "Tokelau" ,ChinessName="托克劳",Tld=".tk"},
            new() { Id = 1966436, ISO = "TL", ISO3 = "TLS", ISONumeric = 626, Fips = "TT", Continent = "OC", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "670",   Name = "Timor Leste" ,ChinessName="东帝汶",Tld=".tl"},
            new() { Id = 1218197, ISO = "TM", ISO3 = "TKM", ISONumeric = 795, Fips = "TX", Continent = "AS", CurrencyCode = "TMT", CurrencyName = "Manat", Phone = "993",  Name = "Turkmenistan" ,ChinessName="土库曼斯坦",Tld=".tm"},
            new() { Id = 2464461, ISO = "TN", ISO3 = "TUN", ISONumeric = 788, Fips = "TS", Continent = "AF", CurrencyCode = "TND", CurrencyName = "Dinar", Phone = "216",   Name = "Tunisia" ,ChinessName="突尼斯",Tld=".tn"},
            new() { Id = 4032283, ISO = "TO", ISO3 = "TON", ISONumeric = 776, Fips = "TN", Continent = "OC", CurrencyCode = "TOP", CurrencyName = "Pa'anga", Phone = "676",  Name = "Tonga" ,ChinessName="汤加",Tld=".to"},
            new() { Id = 298795, ISO = "TR", ISO3 = "TUR", ISONumeric = 792, Fips = "TU", Continent = "AS", CurrencyCode = "TRY", CurrencyName = "Lira", Phone = "90",   Name = "Turkey" ,ChinessName="土耳其",Tld=".tr"},
            new() { Id = 3573591, ISO = "TT", ISO3 = "TTO", ISONumeric = 780, Fips = "TD", Continent = "NA", CurrencyCode = "TTD", CurrencyName = "Dollar", Phone = "+1-868", Name = "Trinidad and Tobago" ,ChinessName="特立尼达和多巴哥",Tld=".tt"},
            new() { Id = 2110297, ISO = "TV", ISO3 = "TUV", ISONumeric = 798, Fips = "TV", Continent = "OC", CurrencyCode = "AUD", CurrencyName = "Dollar", Phone = "688",   Name = "Tuvalu" ,ChinessName="图瓦卢",Tld=".tv"},
            new() { Id = 1668284, ISO = "TW", ISO3 = "TWN", ISONumeric = 158, Fips = "TW", Continent = "AS", CurrencyCode = "TWD", CurrencyName = "Dollar", Phone = "886",   Name = "Taiwan" ,ChinessName="中国台湾",Tld=".tw"},
            new() { Id = 149590, ISO = "TZ", ISO3 = "TZA", ISONumeric = 834, Fips = "TZ", Continent = "AF", CurrencyCode = "TZS", CurrencyName = "Shilling", Phone = "255",  Name = "Tanzania" ,ChinessName="坦桑尼亚",Tld=".tz"},
            new() { Id = 690791, ISO = "UA", ISO3 = "UKR", ISONumeric = 804, Fips = "UP", Continent = "EU", CurrencyCode = "UAH", CurrencyName = "Hryvnia", Phone = "380",   Name = "Ukraine" ,ChinessName="乌克兰",Tld=".ua"},
            new() { Id = 226074, ISO = "UG", ISO3 = "UGA", ISONumeric = 800, Fips = "UG", Continent = "AF", CurrencyCode = "UGX", CurrencyName = "Shilling", Phone = "256",  Name = "Uganda" ,ChinessName="乌干达",Tld=".ug"},
            new() { Id = 5854968, ISO = "UM", ISO3 = "UMI", ISONumeric = 581, Fips = "", Continent = "OC", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "1",     Name = "United States Minor Outlying Islands" ,ChinessName="美国本土外小岛屿",Tld=".um"},
            new() { Id = 6252001, ISO = "US", ISO3 = "USA", ISONumeric = 840, Fips = "US", Continent = "NA", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "1",     Name = "United States" ,ChinessName="美国",Tld=".us"},
            new() { Id = 3439705, ISO = "UY", ISO3 = "URY", ISONumeric = 858, Fips = "UY", Continent = "SA", CurrencyCode = "UYU", CurrencyName = "Peso", Phone = "598",   Name = "Uruguay" ,ChinessName="乌拉圭",Tld=".uy"},
            new() { Id = 1512440, ISO = "UZ", ISO3 = "UZB", ISONumeric = 860, Fips = "UZ", Continent = "AS", CurrencyCode = "UZS", CurrencyName = "Som", Phone = "998",     Name = "Uzbekistan" ,ChinessName="乌兹别克斯坦",Tld=".uz"},
            new() { Id = 3164670, ISO = "VA", ISO3 = "VAT", ISONumeric = 336, Fips = "VT", Continent = "EU", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "379",    Name = "Vatican" ,ChinessName="梵蒂冈",Tld=".va"},
            new() { Id = 3577815, ISO = "VC", ISO3 = "VCT", ISONumeric = 670, Fips = "VC", Continent = "NA", CurrencyCode = "XCD", CurrencyName = "Dollar", Phone = "+1-784", Name = "Saint Vincent and the Grenadines" ,ChinessName="圣文森特和格林纳丁斯",Tld=".vc"},
            new() { Id = 3625428, ISO = "VE", ISO3 = "VEN", ISONumeric = 862, Fips = "VE", Continent = "SA", CurrencyCode = "VES", CurrencyName = "Bolivar Soberano", Phone = "58",  Name = "Venezuela" ,ChinessName="委内瑞拉",Tld=".ve"},
            new() { Id = 3577718, ISO = "VG", ISO3 = "VGB", ISONumeric = 92, Fips = "VI", Continent = "NA", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "+1-284", Name = "British Virgin Islands" ,ChinessName="英属维尔京群岛",Tld=".vg"},
            new() { Id = 4796775, ISO = "VI", ISO3 = "VIR", ISONumeric = 850, Fips = "VQ", Continent = "NA", CurrencyCode = "USD", CurrencyName = "Dollar", Phone = "+1-340", Name = "U.S. Virgin Islands" ,ChinessName="美属维尔京群岛",Tld=".vi"},
            new() { Id = 1562822, ISO = "VN", ISO3 = "VNM", ISONumeric = 704, Fips = "VM", Continent = "AS", CurrencyCode = "VND", CurrencyName = "Dong", Phone = "84",     Name = "Vietnam" ,ChinessName="越南",Tld=".vn"},
            new() { Id = 2134431, ISO = "VU", ISO3 = "VUT", ISONumeric = 548, Fips = "NH", Continent = "OC", CurrencyCode = "VUV", CurrencyName = "Vatu", Phone = "678",    Name = "Vanuatu" ,ChinessName="瓦努阿图",Tld=".vu"},
            new() { Id = 4034749, ISO = "WF", ISO3 = "WLF", ISONumeric = 876, Fips = "WF", Continent = "OC", CurrencyCode = "XPF", CurrencyName = "Franc", Phone = "681",  Name = "Wallis and Futuna" ,ChinessName="瓦利斯和富图纳",Tld=".wf"},
            new() { Id = 4034894, ISO = "WS", ISO3 = "WSM", ISONumeric = 882, Fips = "WS", Continent = "OC", CurrencyCode = "WST", CurrencyName = "Tala", Phone = "685",    Name = "Samoa" ,ChinessName="萨摩亚",Tld=".ws"},
            new() { Id = 69543, ISO = "YE", ISO3 = "YEM", ISONumeric = 887, Fips = "YM", Continent = "AS", CurrencyCode = "YER", CurrencyName = "Rial", Phone = "967",     Name = "Yemen" ,ChinessName="也门",Tld=".ye"},
            new() { Id = 1024031, ISO = "YT", ISO3 = "MYT", ISONumeric = 175, Fips = "MF", Continent = "AF", CurrencyCode = "EUR", CurrencyName = "Euro", Phone = "262",   Name = "Mayotte" ,ChinessName="马约特",Tld=".yt"},
            new() { Id = 953987, ISO = "ZA", ISO3 = "ZAF", ISONumeric = 710, Fips = "SF", Continent = "AF", CurrencyCode = "ZAR", CurrencyName = "Rand", Phone = "27",     Name = "South Africa" ,ChinessName="南非",Tld=".za"},
            new() { Id = 895949, ISO = "ZM", ISO3 = "ZMB", ISONumeric = 894, Fips = "ZA", Continent = "AF", CurrencyCode = "ZMW", CurrencyName = "Kwacha", Phone = "260",   Name = "Zambia" ,ChinessName="赞比亚",Tld=".zm"},
            new() { Id = 878675, ISO = "ZW", ISO3 = "ZWE", ISONumeric = 716, Fips = "ZI", Continent = "AF", CurrencyCode = "ZWL", CurrencyName = "Dollar", Phone = "263",   Name = "Zimbabwe" ,ChinessName="津巴布韦",Tld=".zw"},
            new() { Id = 8505033, ISO = "CS", ISO3 = "SCG", ISONumeric = 891, Fips = "YI", Continent = "EU", CurrencyCode = "RSD", CurrencyName = "Dinar", Phone = "381", Name = "Serbia and Montenegro" ,ChinessName="塞尔维亚和黑山",Tld=".cs"},
            new() { Id = 8505032, ISO = "AN", ISO3 = "ANT", ISONumeric = 530, Fips = "NT", Continent = "NA", CurrencyCode = "ANG", CurrencyName = "Guilder", Phone = "599", Name = "Netherlands Antilles" ,ChinessName="荷属安的列斯群岛",Tld=".an"},
        };

        /// <summary>
        /// 整数型主键（ID）
        /// </summary>
        public required int Id { get; init; }

        /// <summary>
        /// 所属的洲
        /// </summary>
        public required string Continent { get; init; }

        /// <summary>
        /// 官方认可的货币代码（对于没有货币的地区，可能为空）
        /// </summary>
        public required string CurrencyCode { get; init; }

        /// <summary>
        /// 官方认可的货币名称（对于没有货币的地区，可能为空）
        /// </summary>
        public required string CurrencyName { get; init; }

        /// <summary>
        /// 3位数字的国家代码
        /// </summary>
        public required int ISONumeric { get; init; }

        /// <summary>
        /// 国家或地区名称
        /// </summary>
        [Display(Name = "名称（英文）")]
        public required string Name { get; init; }

        /// <summary>
        /// 国家或地区名称
        /// </summary>
        [Display(Name = "名称（中文）")]
        public required string ChinessName { get; init; }

        /// <summary>
        /// ISO 3166-1 二字符国家代码（对于特殊行政区可能为空）
        /// </summary>
        [Display(Name = "代码(ISO2)")]
        public required string ISO { get; init; }

        /// <summary>
        /// ISO 3166-1 三位字母国家代码
        /// </summary>
        [Display(Name = "代码(ISO3)")]
        public required string ISO3 { get; init; }

        /// <summary>
        /// 国家的FIPS代码
        /// </summary>
        [Display(Name = "代码(Fips)")]
        public required string Fips { get; init; }

        /// <summary>
        /// 国家的国际电话拨号区号（如 "+1"）（对于无人居住的地区，可能为空）
        /// </summary>
        [Display(Name = "电话区号")]
        public required string Phone { get; init; }
        /// <summary>
        /// 顶级域名后缀
        /// </summary>
        [Display(Name = "域名后缀")]
        public required string Tld { get; init; }

    }
}
