/*
 * Marker event dispatched after sign-out; Default is a shared instance.
 */
namespace Norvilio.Cloud.Components.Actions;

public sealed class AuthSignOutEvent
{
    public static readonly AuthSignOutEvent Default = new();
}
