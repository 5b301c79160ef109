/*
 * Field holders for search filters. The company options are filled by LinkedInCollectCompanyTask,
 * which leaves a field null when its query key is missing or blank.
 */
namespace Norvilio.OmniMarket.LinkedIn.Services;

public class SearchPeopleOptions
{
    public string? Keyword;
    public string[]? CurrentCompanies;//currentCompany
    public string[]? PastCompanies;//pastCompany
    public string[]? GeoUrns;
    public string[]? ServiceCategories;
    public string[]? Industries;
    public string? Company;
    public string? Title;
    public string[]? ProfileLanguages;
}
/// <summary>
/// Each array field here comes from a JSON array in a query parameter.
/// </summary>
public class SearchCompanyOptions
{
    public string? Keyword;
    public string[]? GeoUrns;
    public string[]? Industries;
    public string[]? CompanySize;
    public string[]? HasJobs;
}
