/*
 * Fixed name and numeric id for the LinkedIn app.
 */
namespace Norvilio.OmniMarket.LinkedIn;

static class Constants
{
    public const string AppName = "linkedin";

    public const long AppId = 128;
}
