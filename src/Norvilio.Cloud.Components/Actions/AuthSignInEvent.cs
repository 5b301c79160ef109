/*
 * Marker event dispatched after sign-in; Default is a shared instance.
 */
namespace Norvilio.Cloud.Components.Actions;

public sealed class AuthSignInEvent
{
    public static readonly AuthSignInEvent Default = new();
}
