/*
 * Data holder for one Google Maps shop result, pairing the search keyword and location with the
 * listing's shown details.
 */
namespace Norvilio.OmniMarket.Google.Automation;

public class GoogleMapShopSearchItem
{
    public string Keyword { get; set; }
    public string Location { get; set; }
    public string Avatar { get; set; }
    public string Title { get; set; }
    public string Kind { get; set; }
    public string Address { get; set; }
    public string Phone { get; set; }
    public string Authority { get; set; }
    public string PlusCode { get; set; }
    public string Link { get; set; }
}
