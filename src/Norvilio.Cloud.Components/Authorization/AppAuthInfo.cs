/*
 * Carries the access token and optional user name and password credentials.
 */
namespace Norvilio.Cloud.Components.Authorization;

public class AppAuthInfo
{
    public string AccessToken { get; set; }

    public string? UserName { get; set; }

    public string? Password { get; set; }
}
