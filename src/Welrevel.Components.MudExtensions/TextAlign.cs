/*
 * Three horizontal alignment choices; Left is zero, so it is the default value.
 */
namespace Welrevel.Components.MudExtensions;
public enum TextAlign
{
    Left,
    Center,
    Right
}
