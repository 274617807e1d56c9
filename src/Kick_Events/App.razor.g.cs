#pragma warning disable 1591
namespace Kick_Events
{
    #line hidden
    using global::Microsoft.AspNetCore.Components;
    public class App : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Authorization.CascadingAuthenticationState>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.Router>(2);
                __builder2.AddComponentParameter(3, "AppAssembly", typeof(global::Kick_Events.App).Assembly);
                __builder2.AddAttribute(4, "Found", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.RouteData>)((routeData) => (__builder3) => {
                    __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.Authorization.AuthorizeRouteView>(5);
                    __builder3.AddComponentParameter(6, "RouteData", routeData);
                    __builder3.AddComponentParameter(7, "DefaultLayout", typeof(global::Kick_Events.Shared.MainLayout));
                    __builder3.AddAttribute(8, "Authorizing", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.FocusOnNavigate>(9);
                        __builder4.AddComponentParameter(10, "RouteData", routeData);
                        __builder4.AddComponentParameter(11, "Selector", "h1");
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(12, "\r\n                    ");
__builder4.AddMarkupContent(13, "<text>Authorizing user, please wait...</text>");
                    }
                    ));
                    __builder3.AddAttribute(14, "NotAuthorized", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Authorization.AuthenticationState>)((context) => (__builder4) => {
                        __builder4.AddMarkupContent(15, "<text>Sorry, you are not authorized to access this page.</text>");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.AddAttribute(16, "NotFound", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(17);
                    __builder3.AddAttribute(18, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddContent(19, "Not found");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(20, "\r\n            ");
                    __builder3.OpenComponent<global::Microsoft.AspNetCore.Components.LayoutView>(21);
                    __builder3.AddComponentParameter(22, "Layout", typeof(global::Kick_Events.Shared.MainLayout));
                    __builder3.AddAttribute(23, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.AddMarkupContent(24, "<p role=\"alert\">Sorry, there\'s nothing at this address.</p>");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
