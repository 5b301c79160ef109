/*
 * Each test calls one static parser, validator or restore helper of the LinkedIn module directly
 * on literal input and checks what it returns, with no browser, server or fixture involved.
 */
using Norvilio.Automation;
using Norvilio.Cloud.Components.Authorization;
using Norvilio.OmniMarket;
using Norvilio.OmniMarket.LinkedIn;
using Norvilio.OmniMarket.LinkedIn.Actions;
using Norvilio.OmniMarket.LinkedIn.Automation;
using Norvilio.OmniMarket.LinkedIn.Components.Dialogs;

namespace Norvilio.Tests.LinkedIn;

/// <summary>The rules the LinkedIn jobs rest on: links the dialogs accept, imported lines and cookies, restored senders.</summary>
public class LinkedInRulesTests
{
    /// <summary>
    /// The first row shows a missing scheme and host being added and the query and trailing slash
    /// dropped. The second shows the path kind lowercased ("Company" becomes "company"). The third,
    /// a feed link, is not a profile, so the result is null.
    /// </summary>
    [Theory]
    [InlineData("linkedin.com/in/jane-doe/?trk=x", "https://www.linkedin.com/in/jane-doe")]
    [InlineData("https://www.linkedin.com/Company/acme", "https://www.linkedin.com/company/acme")]
    [InlineData("https://www.linkedin.com/feed/", null)]
    public void Profile_links_are_normalised_or_rejected(string input, string? expected)
        => Assert.Equal(expected, LinkedInValidator.ValidateProfileUrl(input));

    [Fact]
    public void Search_links_must_match_their_kind_and_carry_list_filters_as_json_arrays()
    {
        // The filter value is the percent-encoded JSON array ["B"], which is accepted. The bare B
        // on the next line is rejected, and a companies link fails the people validator.
        Assert.NotNull(LinkedInValidator.ValidateCompanySearchUrl("https://www.linkedin.com/search/results/companies/?companySize=%5B%22B%22%5D"));
        Assert.Null(LinkedInValidator.ValidateCompanySearchUrl("https://www.linkedin.com/search/results/companies/?companySize=B"));
        Assert.Null(LinkedInValidator.ValidatePeopleSearchUrl("https://www.linkedin.com/search/results/companies/?keywords=a"));
        // When a key repeats, the first value is returned, still percent-encoded.
        Assert.Equal("%22a%20b%22", WebUtils.ParseQueryString("https://x/?keywords=%22a%20b%22&keywords=c")["keywords"]);
    }

    [Fact]
    public void Imported_lines_need_a_user_and_a_password()
    {
        // The lines mix "----" and tab separators with CRLF and LF endings and include a blank
        // line. "only-user" has no password and ",pw" has no user, so both are dropped. The second
        // item has no recovery e-mail, so it prints as empty.
        var items = AccountImportDialog.ParseAccounts("a@x.com----pw----r@x.com\r\n\r\nb@x.com\tpw2\nonly-user\n,pw");

        Assert.Equal(["a@x.com/pw/r@x.com", "b@x.com/pw2/"], items.Select(x => $"{x.UserName}/{x.Password}/{x.RecoveryEmail}"));
    }

    [Fact]
    public void Cookies_are_read_from_an_exported_array_or_a_header()
    {
        // The exported form carries expirationDate as a string, which is read into the numeric
        // Expires of 1893456000.5.
        var exported = AccountImportCookieCommand.ParseCookies("""[{"name":"li_at","value":"v1","domain":".www.linkedin.com","expirationDate":"1893456000.5","httpOnly":true}]""");
        var header = AccountImportCookieCommand.ParseCookies("li_at=v2; JSESSIONID=\"ajax:1\"; broken");

        Assert.Equal(("li_at", "v1", 1893456000.5, true), (exported[0].Name, exported[0].Value, exported[0].Expires, exported[0].HttpOnly));
        Assert.Equal(["li_at=v2", "JSESSIONID=\"ajax:1\""], header.Select(x => $"{x.Name}={x.Value}"));
        Assert.All(header, x => Assert.Equal(".www.linkedin.com", x.Domain));
        // Malformed JSON yields an empty list instead of an exception.
        Assert.Empty(AccountImportCookieCommand.ParseCookies("[not json"));
    }

    [Fact]
    public void Restored_senders_are_linked_to_their_accounts_and_the_others_left_out()
    {
        var state = new LinkedInState(new AuthState());
        state.Accounts.Add(new LinkedInAccount { Id = "a" });

        // The sender "gone" has no account with its Id and is left out. Sender "a" is linked to
        // the very instance held in state.Accounts.
        LinkedInStateService.RestoreImSenders(state, [new AutomaImSender { Id = "a" }, new AutomaImSender { Id = "gone" }]);

        Assert.Same(state.Accounts[0], Assert.Single(state.ImSenders).Account);
    }
}
