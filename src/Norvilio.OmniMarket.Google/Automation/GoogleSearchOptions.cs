/*
 * Carries the settings for a Google search run, as a mutable class and an interface with the same
 * five read-write properties.
 */
using System.Collections.Generic;

namespace Norvilio.OmniMarket.Google.Automation
{
    public class GoogleSearchOptions : IGoogleSearchOptions
    {
        /// <summary>
        /// Null until assigned, as is SearchCountryIds; neither list is created by default.
        /// </summary>
        public List<string> SearchKeywords { get; set; }

        public List<int> SearchCountryIds { get; set; }

        /// <summary>
        /// Starts at 1 unless a caller sets it.
        /// </summary>
        public int IntervalSeconds { get; set; } = 1;

        public bool DeepSearchCountry { get; set; }

        public int ProxyId { get; set; }
    }

    public interface IGoogleSearchOptions
    {
        List<string> SearchKeywords { get; set; }
        List<int> SearchCountryIds { get; set; }
        int IntervalSeconds { get; set; }
        bool DeepSearchCountry { get; set; }
        int ProxyId { get; set; }
    }
}
