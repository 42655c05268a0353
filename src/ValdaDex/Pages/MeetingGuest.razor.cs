/*
 * Loads a meeting for a guest view that uses no authentication and keeps it current by polling. On
 * initialization it creates a client without authentication, fetches the meeting once, then starts
 * a timer that refetches every five seconds and asks the component to re-render. Each fetch posts
 * the meeting id to a server function and unwraps a stored record whose ZenleRenMeeting field is
 * itself JSON. The loading flag stays true until a meeting has been obtained.
 */
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph;
using Microsoft.JSInterop;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;

namespace ValdaDex.Pages
{
    public partial class MeetingGuest : ComponentBase
    {
        [Parameter]
        public string url { get; set; }

        public class documentData
        {
            public string name { get; set; }
        }

        public ZenleRenMeeting runningMeeting { get; set; }
        public HttpClient NoAuthenticationClient { get; set; }
        public System.Threading.Timer timer;

        protected override async Task OnInitializedAsync()
        {

            NoAuthenticationClient = ClientFactory.CreateClient("ServerAPI.NoAuthenticationClient");
            await LoadMeeting(url);

            timer = new System.Threading.Timer(
                async (stateInfo) =>
                {
                    // The flag makes a tick return at once while the previous fetch is still
                    // running, so a slow fetch is not overlapped by the next one.
                    if (polling) return;
                    polling = true;
                    try
                    {
                        await LoadMeeting(url);
                        loading = runningMeeting == null;
                        // InvokeAsync moves the render request onto the component's dispatcher,
                        // because the timer callback runs on a thread-pool thread.
                        await InvokeAsync(StateHasChanged);
                    }
                    catch (Exception)
                    {
                        // the next poll tries again
                    }
                    polling = false;
                }, new System.Threading.AutoResetEvent(false), 5000, 5000);
            loading = runningMeeting == null;
        }

        public async Task LoadMeeting(string MeetingId)
        {

            var FunctionURL = "api/GetMeeting";

            var request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                RequestUri = new Uri(FunctionURL, UriKind.Relative),
                Content = new StringContent(MeetingId, Encoding.UTF8),

            };
            var result = await NoAuthenticationClient.SendAsync(request);
            // On a failed status the previous runningMeeting is kept; if the first load fails it
            // stays null, so loading remains true.
            if (!result.IsSuccessStatusCode) return;
            var JsonString = await result.Content.ReadAsStringAsync();

            var options = new System.Text.Json.JsonSerializerOptions
            {
                AllowTrailingCommas = true,
                PropertyNameCaseInsensitive = true,
            };
            MeetingStorage StoredMeeting = System.Text.Json.JsonSerializer.Deserialize<MeetingStorage>(JsonString, options);
            // The stored record carries the meeting as a JSON string, so it is deserialized a
            // second time with the same options.
            runningMeeting = System.Text.Json.JsonSerializer.Deserialize<ZenleRenMeeting>(StoredMeeting.ZenleRenMeeting, options);

        }

        public bool loading { get; set; } = true;

        private bool polling;

        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject]
        private IHttpClientFactory ClientFactory { get; set; }

    }
}
