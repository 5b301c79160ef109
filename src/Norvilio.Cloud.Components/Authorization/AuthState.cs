/*
 * Observable authentication snapshot. The source generator turns each [Notify] field into a
 * tracked property, and writers call AcceptChanges after updating it.
 */
using SourceGeneration.ChangeTracking;

namespace Norvilio.Cloud.Components.Authorization;

[ChangeTracking]
public partial class AuthState
{
    [Notify] private bool _isAuthenticated = false;

    [Notify] private AppClientInfo client = new() { Manufacturer = string.Empty, Title = string.Empty };

    [Notify] private AppUserInfo user = new();

    [Notify] private AppAuthInfo auth = new();

    [Notify] private AppSubscriptionInfo subscription = new() { Name = string.Empty };
}
