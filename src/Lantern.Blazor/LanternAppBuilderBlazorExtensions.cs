/*
 * Registers Blazor web view services and describes Blazor-hosted windows for a LanternAppBuilder.
 * UseBlazorWebView adds the services, and each ConfigueWindow overload wraps a root component
 * type, a DOM selector and window options in a BlazorWindowFactory, then passes it to the builder
 * under a name. Calling Create on that factory later builds a LanternBlazorWindow with the service
 * provider. The overloads that take an options callback start from the Blazor defaults built here.
 * The overloads that take an options object fall back to a plain BrowserWindowOptions.
 */
using Lantern;
using Lantern.Blazor;
using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.Components.WebView;



namespace Lantern.Blazor;

public static class LanternAppBuilderBlazorExtensions
{
    public static LanternAppBuilder UseBlazorWebView(this LanternAppBuilder builder)
    {
        // TryAdd keeps any IFileProvider that is already registered. Otherwise static assets are
        // served from the wwwroot folder under the application base directory, and the window's
        // web view manager resolves this provider.
        builder.Services.TryAddSingleton<IFileProvider>(
            _ => new PhysicalFileProvider(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot")));
        builder.Services.AddBlazorWebView();

        return builder;
    }

    /// <summary>
    /// Builds the Blazor defaults first and lets the callback change them. It then forwards with an
    /// empty name to the overload that takes name, selector and options.
    /// </summary>
    public static LanternAppBuilder ConfigueWindow<TComponent>(this LanternAppBuilder builder, string? selector = null, Action<BrowserWindowOptions>? optionsAction = null)
        where TComponent : IComponent
    {
        var options = CreateDefaultBlazorWindowOptions();
        optionsAction?.Invoke(options);

        return builder.ConfigueWindow<TComponent>(string.Empty, selector, options);
    }

    public static LanternAppBuilder ConfigueWindow<TComponent>(this LanternAppBuilder builder, string name, string selector, Action<BrowserWindowOptions>? optionsAction = null)
        where TComponent : IComponent
    {
        var options = CreateDefaultBlazorWindowOptions();
        optionsAction?.Invoke(options);

        return builder.ConfigueWindow<TComponent>(name, selector, options);
    }


    /// <summary>
    /// A null selector becomes "app". Null options become a fresh BrowserWindowOptions, not the
    /// defaults from CreateDefaultBlazorWindowOptions.
    /// </summary>
    public static LanternAppBuilder ConfigueWindow<TComponent>(this LanternAppBuilder builder, string selector, BrowserWindowOptions? options = null)
        where TComponent : IComponent
    {
        return builder.ConfigueWindow(string.Empty, new BlazorWindowFactory
        {
            ComponentType = typeof(TComponent),
            Selector = selector ?? "app",
            Options = options ?? new BrowserWindowOptions()
        });
    }
    

    public static LanternAppBuilder ConfigueWindow<TComponent>(this LanternAppBuilder builder, string name, string? selector = null, BrowserWindowOptions? options = null) 
        where TComponent : IComponent
    {
        return builder.ConfigueWindow(name, new BlazorWindowFactory
        {
            ComponentType = typeof(TComponent),
            Selector = selector ?? "app",
            Options = options ?? new BrowserWindowOptions()
        });
    }

    /// <summary>
    /// Turns off browser chrome such as accelerator keys, context menus, dev tools, the status bar,
    /// the nav bar and zoom. Web messages and script stay on, because the Blazor bridge needs both,
    /// and the window stays resizable.
    /// </summary>
    private static BrowserWindowOptions CreateDefaultBlazorWindowOptions()
    {
        BrowserWindowOptions options = new();
        options.IsDefaultAcceleratorKeysEnabled = false;
        options.IsDefaultContextMenusEnabled = false;
        options.IsDevToolsEnabled = false;
        options.IsStatusBarEnabled = false;
        options.IsGpuDisabled = false;
        options.IsBuiltInErrorPageEnabled = false;
        options.IsInPrivateMode = false;
        options.IsHostObjectsAllowed = false;
        options.IsNavBarEnabled = false;
        options.IsZoomControlEnabled = false;
        options.IsPasswordAutosaveEnabled = false;
        options.IsWebMessageEnabled = true;
        options.IsScriptEnabled = true;
        options.IsResizable = true;

        return options;
    }

    /// <summary>
    /// Holds the window description until the builder asks for a window. Each call to Create builds
    /// a new LanternBlazorWindow from the same options, component type and selector.
    /// </summary>
    private class BlazorWindowFactory : IBrowserWindowFactory
    {
        public required BrowserWindowOptions Options;
        public required Type ComponentType;
        public required string Selector;

        public IBrowserWindow Create(IServiceProvider services)
        {
            return new LanternBlazorWindow(Options, services, ComponentType, Selector);
        }
    }


}
