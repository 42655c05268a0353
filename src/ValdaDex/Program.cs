/*
 * Sets up and starts the browser-hosted app: it mounts the root components, registers every
 * injected service and wires sign-in so Microsoft Graph calls carry the user's token. Main builds
 * the host and registers OIDC sign-in, then AddServices registers the Graph client over a named
 * HttpClient "Graph". It gets that client's builder back so Main can attach the authorization
 * handler before Build. The meeting store client is a separate named client that gets no handler.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Graph;
using Radzen;
using ValdaDex.Services;
using ZenleRen365.Shared;

namespace ValdaDex
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            builder.RootComponents.Add<App>("#app");
            builder.RootComponents.Add<HeadOutlet>("head::after");

            // An HttpClient injected without a name resolves relative URLs against the address the
            // app itself was served from.
            builder.Services.AddScoped(sp => new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
            // The OIDC provider options (authority, client id and so on) are read from the "Local"
            // configuration section.
            builder.Services.AddOidcAuthentication(options => builder.Configuration.Bind("Local", options.ProviderOptions));
            // The handler attaches an access token only to requests whose URL lies under
            // Graph:BaseUrl. Calls made with the builder's client therefore go out signed in.
            AddServices(builder.Services, builder.Configuration)
                .AddHttpMessageHandler(sp => sp.GetRequiredService<AuthorizationMessageHandler>().ConfigureHandler(new[] { builder.Configuration["Graph:BaseUrl"] }));

            // All registrations must come before Build; once the host is built, its service
            // collection is fixed.
            await builder.Build().RunAsync();
        }

        /// <summary>Registers every service the pages and components inject. Returns the HttpClient that the
        /// GraphServiceClient sends through, for the caller to add the signed-in user's access token.</summary>
        public static IHttpClientBuilder AddServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddLocalization();
            services.AddScoped<DialogService>();
            services.AddScoped<NotificationService>();
            services.AddScoped<TooltipService>();
            services.AddScoped<ContextMenuService>();
            // Singleton, so every page and component reads and changes the same settings object.
            services.AddSingleton<AppConfiguration>();
            services.AddSingleton<ThemeState>();
            services.AddScoped<DataService>();
            services.AddScoped<DragAndDropService>();
            services.AddScoped<ZenleRenActionItems>();
            services.AddScoped<ZenleRenUser>();
            // Components ask for IMeeting and receive a ZenleRenMeeting, one per scope.
            services.AddScoped<IMeeting, ZenleRenMeeting>();
            // This builder is never given the authorization handler, so its requests carry no user
            // token. A missing MeetingStorage:BaseUrl makes the Uri constructor throw when the
            // client is created.
            services.AddHttpClient("ServerAPI.NoAuthenticationClient", client => client.BaseAddress = new Uri(configuration["MeetingStore:BaseUrl"]));
            // The GraphServiceClient is built over the "Graph" named client, so all of its calls
            // pass through the handlers added to that name in Main.
            services.AddScoped(sp => new GraphServiceClient(sp.GetRequiredService<IHttpClientFactory>().CreateClient("Graph"), null, configuration["Graph:BaseUrl"]));
            // The name must match the one used just above, or the handler would end up on a
            // different client.
            return services.AddHttpClient("Graph");
        }
    }
}
