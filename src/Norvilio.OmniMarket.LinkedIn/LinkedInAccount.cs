/*
 * Extends the base automation account with a recovery email and gets "linkedin"-keyed screenshot
 * and avatar URLs from the base class.
 */
namespace Norvilio.OmniMarket.LinkedIn;

using SourceGeneration.ChangeTracking;

[ChangeTracking]
partial class LinkedInAccount : AutomaAccount
{
    public string? RecoveryEmail { get; set; }

    public override string GetScreenshotUrl() => base.GetScreenshotUrl("linkedin");
    public override string GetAvatarUrl() => base.GetAvatarUrl("linkedin");
}
