using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Graph;
using Office365Stub;

namespace ValdaDex.Tests
{
    /// <summary>The Office365 stand-in hosted in the test process, and an access token from its own sign-in</summary>
    public class StandIn : WebApplicationFactory<Office365Stub.Program>
    {
        /// <summary>
        /// Set by the first sign-in and kept for every test of the class.
        /// </summary>
        private string token;

        public GraphStore Store => Services.GetRequiredService<GraphStore>();

        /// <summary>
        /// The getter is synchronous, so the sign-in runs on the thread pool and is waited on once.
        /// </summary>
        public string Token => token ??= Task.Run(SignIn).GetAwaiter().GetResult();

        private async Task<string> SignIn()
        {
            // Redirects are not followed, so the code can be read from the Location header of the
            // authorize reply.
            var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
            // 43 characters, the shortest a PKCE verifier may be.
            var verifier = new string('v', 43);
            // The S256 challenge: the SHA-256 of the verifier, base64url-encoded without padding.
            // The token request must send the same verifier.
            var challenge = WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
            var back = await client.GetAsync($"/authorize?client_id=valdadex&redirect_uri=http://localhost/cb&response_type=code&state=s&code_challenge={challenge}&code_challenge_method=S256");
            var code = QueryHelpers.ParseQuery(back.Headers.Location.Query)["code"].ToString();
            var tokens = await client.PostAsync("/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code", ["code"] = code, ["code_verifier"] = verifier, ["client_id"] = "valdadex"
            }));
            return JsonDocument.Parse(await tokens.Content.ReadAsStringAsync()).RootElement.GetProperty("access_token").GetString();
        }
    }

    /// <summary>A bunit context with the services registered as Program.cs registers them, against the stand-in, for a signed-in user</summary>
    public abstract class AppTest : BunitContext, IClassFixture<StandIn>
    {
        protected readonly StandIn StandIn;

        protected readonly BunitAuthorizationContext Auth;

        protected GraphStore Store => StandIn.Store;

        protected GraphServiceClient Graph => Services.GetRequiredService<GraphServiceClient>();

        protected AppTest(StandIn standIn)
        {
            StandIn = standIn;
            // Loose mode gives JS calls from the components default results instead of failing the
            // render.
            JSInterop.Mode = JSRuntimeMode.Loose;
            DefaultWaitTimeout = TimeSpan.FromSeconds(10);
            var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["Graph:BaseUrl"] = "http://localhost:5100/v1.0", ["MeetingStore:BaseUrl"] = "http://localhost:5100/"
            }).Build();
            // The token is fetched once. The handler reads signedOut on each request, so SignOut
            // stops the token from the next call on.
            var token = standIn.Token;
            ValdaDex.Program.AddServices(Services, configuration).AddHttpMessageHandler(() => new BearerToken(() => signedOut ? null : token));
            // Every named HttpClient, Graph's included, talks to the in-process server rather than
            // the network.
            Services.ConfigureAll<HttpClientFactoryOptions>(o => o.HttpMessageHandlerBuilderActions.Add(b => b.PrimaryHandler = standIn.Server.CreateHandler()));
            Services.AddScoped(_ => standIn.CreateClient());
            Auth = AddAuthorization();
            Auth.SetAuthorized("Alex Wilber");
        }

        private bool signedOut;

        /// <summary>Signs the user out: the pages see no user, and Graph calls carry no token</summary>
        protected void SignOut()
        {
            signedOut = true;
            Auth.SetNotAuthorized();
        }

        /// <summary>No page threw for two seconds: what would show the app's error bar</summary>
        protected void NothingThrows() => Assert.False(Renderer.UnhandledException.Wait(TimeSpan.FromSeconds(2)));

        private IRenderedComponent<Radzen.Blazor.RadzenDialog> dialogs;

        /// <summary>Where the dialogs that DialogService opens render, as in MainLayout</summary>
        protected IRenderedComponent<Radzen.Blazor.RadzenDialog> Dialogs => dialogs ??= Render<Radzen.Blazor.RadzenDialog>();

        /// <summary>Opens a dialog as the pages do; the task ends with the value the dialog closes with</summary>
        protected Task<dynamic> OpenDialog<T>(Dictionary<string, object> parameters) where T : Microsoft.AspNetCore.Components.ComponentBase
        {
            var service = Services.GetRequiredService<Radzen.DialogService>();
            // Opened on the renderer's dispatcher, as a page would.
            return Dialogs.InvokeAsync(() => service.OpenAsync<T>("", parameters));
        }

        /// <summary>Retries the assertion until it passes: for what the stand-in holds, which no render announces</summary>
        protected static void Eventually(Action assertion)
        {
            // 100 retries 100 ms apart give about 10 seconds, the same as DefaultWaitTimeout.
            // After that the filter no longer matches and the assertion's own exception fails the
            // test.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    assertion();
                    return;
                }
                catch (Exception) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>Clicks the button that shows the text</summary>
        protected static void Click(IRenderedComponent<Microsoft.AspNetCore.Components.IComponent> component, string text)
        {
            // EndsWith, because a button's text can start with its icon's name. The wait covers
            // buttons that render after an async load.
            component.WaitForAssertion(() => Assert.Contains(component.FindAll("button"), b => b.TextContent.Trim().EndsWith(text)));
            component.FindAll("button").First(b => b.TextContent.Trim().EndsWith(text)).Click();
        }

        private class BearerToken(Func<string> token) : DelegatingHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // No Authorization header at all while signed out.
                if (token() is { } bearer) request.Headers.Authorization = new("Bearer", bearer);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
