/*
 * Renders RedirectToLogin under bUnit with a signed-in user and no access-denied URL, then checks
 * where it navigates. The expected URI shows even an authorized user being sent to the login page.
 * The absolute address the user was on is escaped into returnUrl.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Welrevel.Components;

namespace Norvilio.Tests.Components;

public class RedirectToLoginTests : BunitContext
{
    [Fact]
    public void Signed_in_user_without_an_access_denied_page_is_sent_to_the_login_page()
    {
        AddAuthorization().SetAuthorized("u");
        var navigation = Services.GetRequiredService<NavigationManager>();
        // Sets the current location first, so the returnUrl the component builds is known in
        // advance.
        navigation.NavigateTo("aggregation");

        Render<RedirectToLogin>(p => p.Add(x => x.LoginUrl, "/login").Add(x => x.AccessDeniedUrl, null!));

        Assert.Equal("http://localhost/login?returnUrl=" + Uri.EscapeDataString("http://localhost/aggregation"), navigation.Uri);
    }
}
