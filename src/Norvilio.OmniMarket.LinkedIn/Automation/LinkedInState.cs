/*
 * Change-tracked LinkedIn application state. It holds the settings and derives trial status and
 * browser quota from the subscription's "linkedin" module.
 */
using Norvilio.Cloud.Components.Authorization;
using Norvilio.OmniMarket.LinkedIn.Components;
using Norvilio.OmniMarket.States;
using SourceGeneration.ChangeTracking;

namespace Norvilio.OmniMarket.LinkedIn.Automation;

[ChangeTracking]
internal partial class LinkedInState : AutomaState<LinkedInAccount>
{
    /// <summary>
    /// LinkedIn系统设置
    /// </summary>
    private LinkedInSettings settings;

    public LinkedInState(AuthState authState) : base(authState)
    {
        settings = new LinkedInSettings();
    }

    public LinkedInSettings Settings
    {
        // LinkedInSettings does not override Equals, so the default comparer compares references.
        // Assigning the same instance raises no notifications, while assigning a different
        // instance with identical contents does.
        get => settings; set
        {
            if (!EqualityComparer<LinkedInSettings>.Default.Equals(settings, value))
            {
                this.OnPropertyChanging(nameof(Settings));
                settings = value;
                this.OnPropertyChanged(nameof(Settings));
            }
        }
    }
    /// <summary>
    /// The state counts as a trial when the subscription lacks the "linkedin" module permission.
    /// </summary>
    public override bool IsTrial => !this.Auth.Subscription.HasModulePermission("linkedin");
    public override long BrowserQuota => this.Auth.Subscription.GetModuleBrowserQuota("linkedin");
    public override string AppName => Constants.AppName;
    public override long AppId => Constants.AppId;
    /// <summary>
    /// This override only calls the base implementation.
    /// </summary>
    [OverrideAcceptChangesMethod]
    protected override void __AcceptChanges()
    {
        base.__AcceptChanges();
    }
}
