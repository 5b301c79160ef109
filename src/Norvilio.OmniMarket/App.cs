/*
 * Builds the application's root UI: a themed set of MudBlazor providers, an app event provider,
 * and a Router that finds routes in this assembly plus several feature assemblies. Until the host
 * signals startup, every matched route renders a loading component. After that, routes render
 * through an authorization-aware view that shows loading while authorizing and redirects
 * unauthorized users to the login page. Unmatched URLs redirect to the settings page. The startup
 * flag is set by a callback registered in OnInitialized, which then requests a re-render.
 */
using System.Reflection;
using Norvilio.OmniMarket.Components;
using Norvilio.OmniMarket.States;
using Lantern;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace Norvilio.OmniMarket
{
    public class App : ComponentBase
    {
        /// <summary>
        /// Starts false and is set to true only by the startup callback; it decides whether routed
        /// pages or the loading screen are shown.
        /// </summary>
        private bool _startup = false;

        [Inject]
        private AppState State { get; set; } = default!;

        [Inject]
        private ILanternApp AppHost { get; set; } = default!;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders;
        /// keep them unique and stable when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudBlazor.MudThemeProvider>(0);
            builder.AddComponentParameter(1, "Theme", Default);
            builder.CloseComponent();

            builder.OpenComponent<MudBlazor.MudPopoverProvider>(2);
            builder.CloseComponent();

            builder.OpenComponent<MudBlazor.MudDialogProvider>(3);
            builder.AddComponentParameter(4, "CloseButton", (bool?)true);
            builder.AddComponentParameter(5, "CloseOnEscapeKey", (bool?)true);
            builder.AddComponentParameter(6, "FullWidth", (bool?)true);
            // With backdrop clicks disabled, dialogs close only through the close button or the
            // Escape key.
            builder.AddComponentParameter(7, "BackdropClick", (bool?)false);
            builder.CloseComponent();

            builder.OpenComponent<MudBlazor.MudSnackbarProvider>(8);
            builder.CloseComponent();

            builder.OpenComponent<Welrevel.Components.MudExtensions.MudActionSnackbar>(9);
            builder.CloseComponent();

            builder.OpenComponent<AppEventProvider>(10);
            builder.CloseComponent();

            builder.OpenComponent<Router>(11);
            builder.AddComponentParameter(12, "AppAssembly", typeof(App).Assembly);
            // Pages declared in these assemblies are routable alongside the pages in this one.
            builder.AddComponentParameter(13, "AdditionalAssemblies", Assemblies);
            builder.AddAttribute(14, "Found", (RenderFragment<RouteData>)RenderFound);
            builder.AddAttribute(15, "NotFound", (RenderFragment)RenderNotFound);
            builder.CloseComponent();
        }

        /// <summary>
        /// The returned fragment reads _startup each time it renders, so the re-render after
        /// startup switches the same route from loading to the authorized view.
        /// </summary>
        private RenderFragment RenderFound(RouteData routeData) => content =>
        {
            if (_startup)
            {
                content.OpenComponent<AuthorizeRouteView>(0);
                content.AddComponentParameter(1, "RouteData", routeData);
                content.AddAttribute(2, "Authorizing", (RenderFragment)(authorizing =>
                {
                    authorizing.OpenComponent<AppLoading>(0);
                    authorizing.CloseComponent();
                }));
                content.AddAttribute(3, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
                {
                    // The current route data is passed along with the login URL.
                    notAuthorized.OpenComponent<AppRedirectToLogin>(0);
                    notAuthorized.AddComponentParameter(1, "LoginUrl", "/login");
                    notAuthorized.AddComponentParameter(2, "RouteData", routeData);
                    notAuthorized.CloseComponent();
                }));
                content.CloseComponent();
            }
            else
            {
                // Uses sequence 4, distinct from the frames in the startup branch.
                content.OpenComponent<AppLoading>(4);
                content.CloseComponent();
            }
        };

        /// <summary>
        /// Any unknown URL sends the user to the settings page instead of showing a not-found
        /// message.
        /// </summary>
        private static void RenderNotFound(RenderTreeBuilder content)
        {
            content.OpenComponent<Welrevel.Components.Redirect>(0);
            content.AddComponentParameter(1, "Url", "/settings");
            content.CloseComponent();
        }

        protected override void OnInitialized()
        {
            // InvokeAsync runs StateHasChanged on the component's dispatcher, which is required if
            // the callback fires on another thread. The returned task is not awaited.
            AppHost.AppStartup.Register(() =>
            {
                _startup = true;
                InvokeAsync(StateHasChanged);
            });
        }

        private static readonly Assembly[] Assemblies =
        [
            typeof(Components.AppLayout).Assembly,
            typeof(LinkedIn.Components.LinkedInLayout).Assembly,
            typeof(Aggregation.Components.AggregationLayout).Assembly,
            typeof(AI.Components.AILayout).Assembly,
            typeof(CodeTables.Components.CodeTableLayout).Assembly,
        ];

        /// <summary>
        /// Only the light palette is customised. All other theme values keep MudTheme's defaults.
        /// </summary>
        public static readonly MudBlazor.MudTheme Default = new()
        {
            PaletteLight = new()
            {
                Primary = MudBlazor.Colors.Blue.Darken1,
                AppbarBackground = MudBlazor.Colors.Gray.Lighten4,
                DrawerBackground = MudBlazor.Colors.Gray.Lighten4,
                Background = MudBlazor.Colors.Gray.Lighten5,
                Surface = MudBlazor.Colors.Gray.Lighten5
            }
        };
    }
}
