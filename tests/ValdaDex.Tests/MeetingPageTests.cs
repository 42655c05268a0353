/*
 * Drives the Meeting page and the guest view. The page saves the running meeting's state as
 * thisMeeting.meetingv1 in the meeting's folder, then builds and finalizes a Word binder. The
 * guest view polls the meeting store through the unauthenticated HTTP client. The helpers read
 * saved files straight from the in-memory store, so the assertions check what was written and not
 * only what the page shows.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Bunit;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using ValdaDex.Pages;
using ZenleRen365.Shared;

namespace ValdaDex.Tests
{
    /// <summary>
    /// xUnit runs the classes of one named collection one at a time, never in parallel with each
    /// other.
    /// </summary>
    [Collection("MeetingBinder, a static class")]
    public class MeetingPageTests(StandIn standIn) : AppTest(standIn)
    {
        /// <summary>
        /// Finds the file of that name directly inside the first folder in the store, or null;
        /// ToList copies the items before the search.
        /// </summary>
        private JsonObject File(string name)
        {
            var folder = (string)Store.Items.First(i => i["folder"] != null)["id"];
            return Store.Items.ToList().FirstOrDefault(i => (string)i["name"] == name && (string)i["parentReference"]["id"] == folder);
        }

        /// <summary>
        /// The file's saved bytes, or null while the file or its content is not there.
        /// </summary>
        private byte[] Content(string name) => File(name) is { } file && Store.Content.TryGetValue((string)file["id"], out var bytes) ? bytes : null;

        private JsonNode State() => JsonNode.Parse(Content("thisMeeting.meetingv1"));

        /// <summary>The item, once the user has opened the Post meeting menu that holds it</summary>
        private static AngleSharp.Dom.IElement MenuItem(IRenderedComponent<Meeting> page, string text)
        {
            page.FindAll("span").First(s => s.TextContent == "Post meeting").Click();
            page.WaitForAssertion(() => Assert.Contains(page.FindAll("span"), s => s.TextContent == text));
            return page.FindAll("span").First(s => s.TextContent == text);
        }

        [Fact]
        public void Running_a_meeting_keeps_its_state_in_the_meeting_folder_with_the_menu_of_each_status_and_a_binder_it_finalizes_before_a_reset()
        {
            var page = Render<Meeting>(p => p.Add(m => m.MeetingId, (string)Store.Events[0]["id"]));
            // Opening the page is enough to write the state file.
            Eventually(() => Assert.NotNull(Content("thisMeeting.meetingv1")));
            // Before the start the menu offers invitations but not decisions.
            page.WaitForAssertion(() => Assert.Contains("Invite participants", page.Markup));
            Assert.DoesNotContain("Add decision", page.Markup);

            Click(page, "Start");
            // Status is saved as its number, so the enum is compared as an int.
            Eventually(() => Assert.Equal((int)MeetingStatus.InSession, (int)State()["Status"]));
            page.WaitForAssertion(() =>
            {
                Assert.Contains("Add decision", page.Markup);
                Assert.DoesNotContain("Invite participants", page.Markup);
            });
            page.Find("textarea[name=Notes]").Change("Launch in May");
            // Notes are saved on change, while the meeting is still in session.
            Eventually(() => Assert.Equal("Launch in May", (string)State()["Notes"]));
            Click(page, "End");

            Eventually(() =>
            {
                Assert.Equal((int)MeetingStatus.Ended, (int)State()["Status"]);
                Assert.Equal("Launch in May", (string)State()["Notes"]);
                // Ending adds a note with the end time to AdditionalNotes and keeps the notes
                // taken earlier.
                Assert.Contains("Meeting ended at", State()["AdditionalNotes"].ToJsonString());
            });
            page.WaitForAssertion(() => Assert.Contains("Finalize binder", page.Markup));
            page.FindAll("span").First(s => s.TextContent == "Get binder").Click();
            Eventually(() => Assert.NotNull(Content("MeetingBinder.docx")));
            using var binder = WordprocessingDocument.Open(new MemoryStream(Content("MeetingBinder.docx")), false);
            Assert.Contains("Falcon weekly sync", binder.MainDocumentPart.Document.Body.InnerText);
            var start = DateTime.Parse((string)Store.Events[0]["start"]["dateTime"]).ToLocalTime();
            // The binder's date is the event's start in local time, as weekday, day, short month,
            // year and 24-hour time.
            Assert.Contains($"Date: {start:dddd d MMM yyyy HH:mm}", binder.MainDocumentPart.Document.Body.InnerText);

            // Getting the binder opens it through JS interop, before the binder is finalized.
            Eventually(() => JSInterop.VerifyInvoke("open"));
            MenuItem(page, "Finalize binder").Click();
            Eventually(() =>
            {
                // Finalizing attaches a PDF of the binder to the calendar event and removes the
                // Word file from the folder.
                Assert.Contains(Store.Attachments.ToList(), a => (string)a["eventId"] == (string)Store.Events[0]["id"] && (string)a["name"] == "MeetingBinder.PDF");
                Assert.Null(File("MeetingBinder.docx"));
            });
            // Dialogs is read before Reset meeting is clicked, ahead of the confirmation it has to
            // show.
            _ = Dialogs;
            MenuItem(page, "Reset meeting").Click();
            Click(Dialogs, "Yes");
            // After the reset the page is back to the menu of a meeting not yet started.
            page.WaitForAssertion(() => Assert.Contains("Invite participants", page.Markup));
        }

        [Fact]
        public async Task The_guest_view_shows_the_meeting_once_it_is_saved_to_the_meeting_store_changes_nothing_and_polls_on_through_an_outage()
        {
            var outage = false;
            var refused = 0;
            // Only the named client used by the guest view and Share gets the handler; while
            // outage is set, its requests are refused and counted in refused.
            Services.Configure<HttpClientFactoryOptions>("ServerAPI.NoAuthenticationClient", o => o.HttpMessageHandlerBuilderActions.Add(b => b.AdditionalHandlers.Add(new Outage(() => outage, () => refused++))));
            IMeeting meeting = new ZenleRenMeeting(await Graph.Me.Events[(string)Store.Events[1]["id"]].GetAsync()) { Notes = "Budget approved", Status = MeetingStatus.InSession };
            meeting.Decisions.Add(new MeetingDecision { Title = "Launch in May", Status = "Agreed" });
            var client = Services.GetRequiredService<IHttpClientFactory>().CreateClient("ServerAPI.NoAuthenticationClient");
            // A new key for each run, so the page cannot find an entry saved earlier.
            var rowKey = Guid.NewGuid().ToString();
            Task Share() => client.PostAsJsonAsync("api/saveMeetingFile", new MeetingStorage { PartitionKey = "ZenleRen365", RowKey = rowKey, ZenleRenMeeting = JsonSerializer.Serialize(meeting) });

            // The link opened before the meeting is in the store
            var page = Render<MeetingGuest>(p => p.Add(g => g.url, rowKey));
            // The save happens only after the page is up, so the page must poll again to show it;
            // the wait allows ten seconds.
            await Share();
            page.WaitForAssertion(() => Assert.Contains("Budget review", page.Markup), TimeSpan.FromSeconds(10));

            Assert.Contains("Launch in May", page.Markup);
            Assert.Contains("Budget approved", page.Find("textarea").GetAttribute("value") ?? page.Find("textarea").TextContent);
            // With no buttons, the guest can read the meeting but not change it.
            Assert.Empty(page.FindAll("button"));

            outage = true;
            // Waits until at least one poll has been refused before the network comes back.
            Eventually(() => Assert.NotEqual(0, refused));
            outage = false;
            meeting.Notes = "Budget approved, launch in May";
            // The changed notes reach the page after the outage only if it kept polling.
            await Share();
            page.WaitForAssertion(() => Assert.Contains("launch in May", page.Find("textarea").GetAttribute("value") ?? page.Find("textarea").TextContent), TimeSpan.FromSeconds(10));
            // Stops the page's polling timer so it does not run past the test.
            page.Instance.timer.Dispose();
        }

        private class Outage(Func<bool> down, Action refuse) : DelegatingHandler
        {
            /// <summary>
            /// While down() is true, each request is counted and fails with HttpRequestException
            /// without reaching the server; otherwise it goes on down the handler chain.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (!down()) return base.SendAsync(request, cancellationToken);
                refuse();
                throw new HttpRequestException("The network is down");
            }
        }
    }
}
