/*
 * Runs the page for one calendar event: it loads the event through Microsoft Graph, wraps it in a
 * ZenleRenMeeting held in runningMeeting, and builds cards and a Radzen menu in code from that
 * object. Timer, notes, agenda and participant callbacks change runningMeeting and persist it
 * through SaveRunningMeeting. That method writes a JSON file named thisMeeting.meetingv1 into the
 * meeting's drive folder and posts the same state to the api/saveMeetingFile endpoint. The folder
 * id arrives only through the file explorer's MeetingFolderFound callback, which loads existing
 * state or creates it. runningMeeting.Status decides which menu actions appear.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Graph;
using Microsoft.Graph.Me.Drive;
using Microsoft.JSInterop;
using ZenleRen365.Shared;
using Radzen;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Linq;
using Microsoft.Graph.Me.Events.Item.Attachments;
using Microsoft.Graph.Models;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Drives.Item.Items.Item.Children;
using Microsoft.Graph.Drives.Item.Items.Item.Content;
using DocumentFormat.OpenXml.Wordprocessing;
using Microsoft.Extensions.Logging;
using ZenleRen.Components.ActionItems;
using Microsoft.Extensions.Localization;
using HtmlAgilityPack;
using Microsoft.Graph.Me.Events.Item;
using Microsoft.Graph.Me.Events.Item.Cancel;
using System.Data;
using Radzen.Blazor;

namespace ValdaDex.Pages
{
    /// <summary>
    /// Routable page whose {meetingid} segment binds to MeetingId. Blazor matches route parameter
    /// names without regard to case, so the lowercase template still fills the PascalCase property.
    /// </summary>
    [Route("/Meeting/{meetingid}")]
    public class Meeting : ComponentBase
    {
        #region Properties 

        /// <summary>
        /// Holds the meeting's duration in milliseconds, not ticks, and is set in
        /// MeetingFolderFoundHandler. A one-hour Duration is 36,000,000,000 ticks, and dividing by
        /// TicksPerMillisecond (10,000) gives 3,600,000. Math.Abs keeps the value non-negative even
        /// if Duration is negative.
        /// </summary>
        private long durationTicks;

        /// <summary>
        /// Last remaining time reported by the timer's MeetingClick callback through ClickHandler.
        /// </summary>
        private TimeSpan timeremaining;

        [Inject]
        private ILogger<Meeting> _logger { get; set; }

        [Inject]
        private AppConfiguration _config { get; set; }

        [Inject]
        private NavigationManager _navman { get; set; }

        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// Injected, but OnInitializedAsync replaces it with a ZenleRenMeeting built from the
        /// fetched event. LoadRunningMeeting may replace it again with the copy read from the
        /// drive. Cards receive whichever instance the field holds when the render tree is built.
        /// </summary>
        [Inject]
        private IMeeting runningMeeting { get; set; }

        [Inject]
        NotificationService notificationService { get; set; }

        [Inject]
        DialogService dialogService { get; set; }

        [Inject]
        GraphServiceClient _graph { get; set; }

        /// <summary>
        /// Cascaded by the authorization layer and awaited once in OnInitializedAsync to fill User.
        /// User.Identity.Name tags every note the step handlers add.
        /// </summary>
        [CascadingParameter]
        private Task<AuthenticationState> AuthenticationStateTask { get; set; }


        /// <summary>Meeting Id</summary>
        [Parameter]
        public string MeetingId { get; set; }

        /// <summary>Blazor's HTTP client with authentication</summary>
        [Inject]
        public HttpClient Http { get; set; }

        /// <summary>
        /// Source of the named client "ServerAPI.NoAuthenticationClient", which each
        /// SaveRunningMeeting call creates afresh to post state to the functions endpoint.
        /// </summary>
        [Inject]
        private IHttpClientFactory ClientFactory { get; set; }

        /// <summary>Current Meeting</summary>
        private Event ThisMeeting { get; set; }

        /// <summary>Azure Funtions client without any authentication </summary>
        public HttpClient NoAuthenticationClient { get; set; }

        private ClaimsPrincipal User { get; set; }

        /// <summary>
        /// Stays false until both the event and the user are loaded. BuildRenderTree renders
        /// nothing before then, so no rendering code reads ThisMeeting or runningMeeting while they
        /// are still unset.
        /// </summary>
        private bool Ready { get; set; }

        private bool NotesSmall { get; set; } = true;

        #endregion 

        /// <summary>Initialize the meeting component</summary>
        protected override async Task OnInitializedAsync()
        {
            // Fetches the event with the route id from the signed-in user's calendar; everything
            // else on the page is derived from this object.
            ThisMeeting = await _graph.Me.Events[MeetingId].GetAsync();

            if (ThisMeeting == null)
            {
                _navman.NavigateTo("/", false, false);
            }

            // Wraps the event in the meeting state object and subscribes MeetingUpdated, so each
            // OnChange raised by this instance triggers a save.
            runningMeeting = new ZenleRenMeeting(ThisMeeting);
            runningMeeting.OnChange += MeetingUpdated;

            var authstate = await AuthenticationStateTask;
            User = authstate.User;

            // Set last, after both awaits, so the first render that shows content already has
            // ThisMeeting, runningMeeting and User.
            Ready = true;
        }

        #region StepsHandlers 

        /// <summary>
        /// Detaches MeetingUpdated from whichever instance runningMeeting references at this
        /// moment.
        /// </summary>
        public void Dispose()
        {
            runningMeeting.OnChange -= MeetingUpdated;
        }


        /// <summary>
        /// Declared async void so it can serve as an OnChange handler. Callers, the step handlers
        /// included, do not wait for the save, so the page carries on while the upload is in
        /// flight.
        /// </summary>
        private async void MeetingUpdated()
        {
            await SaveRunningMeeting();
        }

        /// <summary>The meeting has been started</summary>
        /// <param name="startedDate">Date and Time of the meeting start</param>
        private void StartedHandler(DateTime startedDate)
        {
            // The toast shows the current clock time, while the note below records the startedDate
            // the timer passed in.
            notificationService.Notify(new NotificationMessage()
            {
                Severity = NotificationSeverity.Info,
                Summary = Loc["MeetingStarted"],
                Detail = $"{Loc["MeetingStartedAt"]} {DateTime.Now}",
                Duration = 4000
            });

            // Appends an HTML paragraph to the meeting notes, attributed to the signed-in user's
            // name.
            runningMeeting.AddNote($"<p><strong>{Loc["MeetingStartedAt"]} {startedDate}</strong></p>", User.Identity.Name);

            runningMeeting.Status = MeetingStatus.InSession;

            // Starts a save without waiting for it. StateHasChanged then re-renders because Status
            // decides both the menu's border colour and which submenus RenderMenuItems builds.
            MeetingUpdated();
            StateHasChanged();
        }

        /// <summary>Meeting has been paused</summary>
        /// <param name="timeRemaining">Time remaining when the meeting was paused</param>
        private void PausedHandler(TimeSpan timeRemaining)
        {
            notificationService.Notify(new NotificationMessage()
            {
                Severity = NotificationSeverity.Info,
                Summary = Loc["MeetingPaused"],
                Detail = $"{Loc["MeetingPausedAt"]} {DateTime.Now}",
                Duration = 4000
            });

            // The remaining time uses escaped colons for hours, minutes and seconds, so 12 minutes
            // 30 seconds prints as 00:12:30. The days part of a TimeSpan is not included in this
            // format.
            runningMeeting.AddNote($"<p><strong>{Loc["MeetingPausedAt"]} {DateTime.Now.ToLocalTime()}.</strong> {Loc["Remaining"]} {timeRemaining:hh\\:mm\\:ss}</p>", User.Identity.Name);
            // Paused is not one of the statuses BuildRenderTree singles out, so the menu falls
            // back to the Other layout with no border class.
            runningMeeting.Status = MeetingStatus.Paused;

            MeetingUpdated();
            StateHasChanged();
        }


        /// <summary>The meeting has been ended</summary>
        /// <param name="timeended">Time the meeting has run</param>
        private void EndedHandler(TimeSpan timeended)
        {
            // Shown with Error severity, unlike the Info toasts for start and pause.
            notificationService.Notify(new NotificationMessage()
            {
                Severity = NotificationSeverity.Error,
                Summary = Loc["MeetingEnded"],
                Detail = $"{Loc["MeetingEndedAt"]} {DateTime.Now}",
                Duration = 4000
            });

            runningMeeting.AddNote($"<p><strong>{Loc["MeetingEndedAt"]} {DateTime.Now.ToLocalTime()}.</strong> {Loc["Remaining"]} {timeended:hh\\:mm\\:ss}</p>", User.Identity.Name);
            // Ended makes RenderMenuItems add the post-meeting submenu and makes BuildRenderTree
            // draw a red bottom border.
            runningMeeting.Status = MeetingStatus.Ended;
            MeetingUpdated();
            StateHasChanged();
        }

        private void ResetHandler()
        {
            // A reset from the timer only logs a note and moves Status back to NotStarted. Unlike
            // ResetMeeting, it leaves AdditionalNotes and RemainingTime as they are.
            runningMeeting.AddNote($"<p><strong>{Loc["MeetingResetAt"]} {DateTime.Now.ToLocalTime()}.</strong>", User.Identity.Name);
            runningMeeting.Status = MeetingStatus.NotStarted;
            MeetingUpdated();
            StateHasChanged();
        }

        private async Task RunningAgendaChangedHandler(Agenda thisAgenda)
        {
            // The localized text carries a %1 placeholder that is replaced with the agenda name.
            // For example, the template "Agenda %1 added" with the name "Weekly" gives "Agenda
            // Weekly added". The save is awaited afterwards.
            runningMeeting.AddNote($"<p><strong>" + Loc["AgendaAddedToMeeting"].Value.Replace("%1", thisAgenda.Name) + ".</strong>", User.Identity.Name);
            await SaveRunningMeeting();
        }

        /// <summary>Clean up the folder and it to the running meeting</summary>
        /// <param name="runningmtgFolder">The Drive Item representing the folder</param>
        /// <returns></returns>
        private async Task MeetingFolderFoundHandler(DriveItem runningmtgFolder)
        {
            // Every drive read and write in this class addresses runningMeeting.MeetingFolderId,
            // and this callback from the file explorer is where it gets its value.
            runningMeeting.MeetingFolderId = runningmtgFolder.Id;

            // If the folder already holds thisMeeting.meetingv1, the saved state is loaded and
            // reconciled. Otherwise the in-memory state is written out, which creates the file.
            if (await CheckifMeetingFileExists())
            {
                await LoadRunningMeeting();
            }
            else
            {
                await SaveRunningMeeting();
            }

            // Computed after the load, so it reflects the Duration of the state read from the
            // drive when one existed.
            durationTicks = Math.Abs(runningMeeting.Duration.Ticks / TimeSpan.TicksPerMillisecond);

            // Subscribes on whatever object runningMeeting now references, because
            // LoadRunningMeeting may have swapped in a freshly deserialized copy.
            runningMeeting.OnChange += MeetingUpdated;
        }

        /// <summary>Notes changed in the notes card</summary>
        /// <param name="Notes"></param>
        private async void NotesChangedHandler(string Notes)
        {
            // Awaits the save first, so the NotesUpdated toast appears only after the upload code
            // returns. The notes themselves are read from runningMeeting, which the notes card
            // also holds.
            await SaveRunningMeeting();
            notificationService.Notify(new NotificationMessage()
            {
                Severity = NotificationSeverity.Info,
                Summary = Loc["NotesUpdated"],
                Detail = "",
                Duration = 2000
            });
        }

        /// <summary>Refresh the component when the participant list has been updated</summary>
        private async void ParticipantAddedHandler()
        {
            // Notify and the re-render let the cards show the new participant before the slower
            // save. Because this method is async void, AddParticipant continues without waiting
            // for the save.
            runningMeeting.Notify();
            StateHasChanged();
            await SaveRunningMeeting();
        }

        /// <summary>Remaining time to the meeting click event </summary>
        /// <param name="timeRemaining">Time remaining</param>
        private void ClickHandler(TimeSpan timeRemaining)
        {
            timeremaining = timeRemaining;
        }

        #endregion

        #region Lifecycle

        /// <summary>Save the binder to the meeting's sharepoint folder, and return the URL</summary>
        /// <param name="ms">the MemoryStream containing the binder</param>
        /// <param name="fileName">The Binder Filename</param>
        /// <returns>Returns the Sharepoint Meeting Folder binder URL</returns>
        private async Task<string> SaveBinder(MemoryStream ms, string fileName)
        {
            var drive = await _graph.Me.Drive.GetAsync();
            // After the document is written, the stream's position can sit at its end. Rewinding
            // makes the upload send the whole package.
            ms.Position = 0;
            // Uploads by path under the meeting folder, so a later binder with the same name
            // replaces the item at that path. The returned id becomes binderdocId, which
            // FinalizeBinder later converts and deletes.
            var thisItem = await _graph.Drives[drive.Id].Items[runningMeeting.MeetingFolderId].ItemWithPath(fileName).Content.PutAsync(ms);
            runningMeeting.binderdocId = thisItem.Id;

            return thisItem.WebUrl;
        }

        /// <summary>Save a copy of the Current Meeting state to Sharepoint</summary>
        private async Task SaveRunningMeeting()
        {
            // The JSON is captured here, before FunctionsGuid is updated at the end of this
            // method. Both the drive copy and the posted copy therefore carry the key as it stood
            // when the save began.
            string json = JsonSerializer.Serialize(runningMeeting);
            // The same literal name is what CheckifMeetingFileExists, LoadRunningMeeting and
            // ShareMeeting search the folder for.
            string fileName = "thisMeeting.meetingv1";

            Console.WriteLine(json);

            // One UTF-8 stream is shared by the drive uploads below and disposed in the finally
            // block.
            System.IO.MemoryStream mystream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(json));

            try
            {                
                DriveItem newDriveItem = new DriveItem
                {
                    Name = fileName
                };

                // When no state file exists yet, an empty child item with the name is created and
                // the JSON bytes are then put into it. A failure of that content upload is
                // swallowed, and the created item stays in place.
                if (!await CheckifMeetingFileExists())
                {
                    var thisdrive = await _graph.Me.Drive.GetAsync();
                    var newFile = await _graph.Drives[thisdrive.Id].Items[runningMeeting.MeetingFolderId].Children.PostAsync(newDriveItem);
                    try
                    {
                        await _graph.Drives[thisdrive.Id].Items[newFile.Id].Content.PutAsync(mystream);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // When the state file exists, the folder's children are listed and each item
                    // with the matching name is overwritten.
                    var thisdrive = await _graph.Me.Drive.GetAsync();
                    var meetingFolderPath = runningMeeting.MeetingFolderId;

                    var thefolderchildren = await _graph.Drives[thisdrive.Id].Items[meetingFolderPath].Children.GetAsync();

                    foreach (var file in thefolderchildren.Value)
                    {
                        if (file.Name == "thisMeeting.meetingv1")
                        {
                            try
                            {
                                // Reads the item's current ETag and sends it as If-Match, so the
                                // overwrite only succeeds if the file has not changed since. A
                                // rejected precondition throws, and the catch below drops the
                                // exception.
                                var driveitem = await _graph.Drives[thisdrive.Id].Items[file.Id].GetAsync();
                                var etag = driveitem.ETag;

                                await _graph.Drives[thisdrive.Id].Items[file.Id].Content.PutAsync(mystream, requestConfiguration => requestConfiguration.Headers.Add("If-Match", etag ?? ""));

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // After the drive copy is written, the same state goes to the functions endpoint
                // through the client without authentication.
                NoAuthenticationClient = ClientFactory.CreateClient("ServerAPI.NoAuthenticationClient");
                // Uses a fixed PartitionKey. The RowKey is the meeting's FunctionsGuid, or a new
                // GUID when the meeting has none yet.
                var mystorage = new MeetingStorage { PartitionKey = "ZenleRen365" };

                if (string.IsNullOrEmpty(runningMeeting.FunctionsGuid))
                {
                    mystorage.RowKey = Guid.NewGuid().ToString();
                }
                else
                {
                    mystorage.RowKey = runningMeeting.FunctionsGuid;
                }

                mystorage.ZenleRenMeeting = JsonSerializer.Serialize(runningMeeting);

                var result = await NoAuthenticationClient.PostAsJsonAsync<MeetingStorage>("api/saveMeetingFile", mystorage);

                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };

                // The body is read as text and deserialized case-insensitively, so a camelCase
                // rowKey in the response still maps to RowKey.
                string jsonstring = await result.Content.ReadAsStringAsync();

                var storedMeeting = JsonSerializer.Deserialize<MeetingStorage>(jsonstring, options);

                // The returned RowKey becomes FunctionsGuid. From the first save on, later saves
                // reuse it, and ShowQRCode and LoadRunningMeeting build the guest URL from it.
                runningMeeting.FunctionsGuid = storedMeeting.RowKey;
            }
            finally
            {
                // Runs even when a Graph or HTTP call throws. Exceptions outside the inner catches
                // still propagate out of this method.
                mystream.Dispose();
            }
        }

        private async Task<bool> CheckifMeetingFileExists()
        {
            // Until the file explorer reports the folder there is no id, so the check answers
            // false without calling Graph.
            if (string.IsNullOrEmpty(runningMeeting.MeetingFolderId))
            {
                return false;
            }
            else
            {
                bool retval = false;

                // The user's drive is fetched on each call to get the drive id used in the Drives
                // path.
                var drive = await _graph.Me.Drive.GetAsync();

                var children = await _graph.Drives[drive.Id].Items[runningMeeting.MeetingFolderId].Children.GetAsync();

                // The scan does not stop at the first match: any child named thisMeeting.meetingv1
                // makes the result true, and duplicates change nothing.
                foreach (DriveItem file in children.Value)
                {
                    if (file.Name == "thisMeeting.meetingv1")
                    {
                        retval = true;
                    }
                }

                return retval;
            }
        }

        /// <summary>Load a copy of the Current Meeting state from SharePoint</summary>
        private async Task LoadRunningMeeting()
        {

            var drive = await _graph.Me.Drive.GetAsync();

            var children = await _graph.Drives[drive.Id].Items[runningMeeting.MeetingFolderId].Children.GetAsync();

            bool found = false;

            foreach (DriveItem file in children.Value)
            {
                if (file.Name == "thisMeeting.meetingv1")
                {
                    Console.WriteLine("Found Meeting File");
                    var thisFile = await _graph.Drives[drive.Id].Items[file.Id].GetAsync();

                    object downloadUrl = null;

                    // Takes the download URL that Graph returns among the item's untyped
                    // additional data, then fetches the JSON from that URL with the page's
                    // HttpClient.
                    thisFile.AdditionalData?.TryGetValue("@microsoft.graph.downloadUrl", out downloadUrl);

                    var json = await Http.GetStringAsync(downloadUrl.ToString());


                    ZenleRenMeeting loadedMeeting = System.Text.Json.JsonSerializer.Deserialize<ZenleRenMeeting>(json);

                    bool needsave = false;

                    // The notes already in memory win over the saved notes, and any difference
                    // marks the merged state for a save.
                    if (runningMeeting.Notes != loadedMeeting.Notes)
                    {
                        loadedMeeting.Notes = runningMeeting.Notes;
                        needsave = true;
                    }

                    // The loaded copy always gets the id of the event opened through this route.
                    loadedMeeting.meetingId = ThisMeeting.Id;

                    if (runningMeeting.StartDate != loadedMeeting.StartDate)
                    {
                        loadedMeeting.StartDate = loadedMeeting.StartDate;
                        needsave = true;
                    }

                    // A different EndDate also marks the state for a save.
                    if (runningMeeting.EndDate != loadedMeeting.EndDate)
                    {
                        runningMeeting.EndDate = loadedMeeting.EndDate;
                        needsave = true;
                    }

                    // From here on, runningMeeting is the deserialized object. The instance built
                    // in OnInitializedAsync is no longer referenced by this field.
                    runningMeeting = loadedMeeting;
                    
                    found = true;

                    // ReloadAsync is handed the Graph client to refresh the loaded state before
                    // any save.
                    await runningMeeting.ReloadAsync(_graph);

                    // Saving only when something differed avoids an upload on each load where the
                    // saved state already matched.
                    if (needsave)
                    {
                        await SaveRunningMeeting();
                    }
                }
            }

            if (found)
            {
                // Built from the FunctionsGuid of the loaded state. With a BaseUri ending in a
                // slash, the result is the app root followed by meetingGuest/ and that key.
                runningMeeting.GuestURL = _navman.BaseUri + "meetingGuest/" + runningMeeting.FunctionsGuid;
                runningMeeting.Notify();
            }
        }

        /// <summary>Notes have changed size</summary>
        /// <param name="size">True - Minimized, False - Maximized</param>
        private void SizeChangedHandler(bool size)
        {
            // The notes card reports true for minimized. BuildRenderTree reads NotesMinimized to
            // choose between the two page layouts.
            runningMeeting.NotesMinimized = size;
            runningMeeting.Notify();
        }

        #endregion

        #region Menus 
        /// <summary>
        /// Dispatches on the Value string the clicked menu item carries. Items rendered without a
        /// Value, or whose Value matches no case, do nothing. Because it is async void, the menu's
        /// click callback returns before the awaited action ends.
        /// </summary>
        private async void MenuHandler(MenuItemEventArgs e)
        {
            switch (e.Value)
            {
                case "Start Meeting":
                    StartedHandler(DateTime.Now);
                    break;
                // share-meeting and qrcode both open the same join dialog.
                case "share-meeting":
                    ShowQRCode();
                    break;
                case "qrcode":
                    ShowQRCode();
                    break;
                case "add-participant":
                    await AddParticipant();
                    break;
                case "get-binder":
                    await DownloadBinder();
                    break;
                case "choose-agenda":
                    await ChooseAgenda();
                    break;
                case "choose-project":
                    await ChooseProject();
                    break;
                case "setup-online-meeting":
                    await SetupOnlineMeeting();
                    break;
                case "sendnotes":
                    await SendMeetingSummary();
                    break;
                case "resetmeeting":
                    await ResetMeeting();
                    break;
                case "cancel-meeting":
                    await CancelMeeting();
                    break;
                case "send-description":
                    await UpdateMeetingDescription();
                    break;
                case "finalize-binder":
                    await FinalizeBinder();
                    break;
                case "add-decision":
                    await AddDecision();
                    break;
                case "add-action":
                    await AddAction();
                    break;
            }
        }

        private async Task AddDecision()
        {
            // Opens the decision dialog with the running meeting. The dialog's result, or null if
            // it was closed without one, is cast to MeetingDecision.
            var newdecision = await dialogService.OpenAsync<ZenleRen.Components.AddDecision>($"{Loc["AddDecision"]}"
                                          , new Dictionary<string, object>() { { "runningMeeting", runningMeeting } });

            Console.WriteLine("New Decision Added");

            // The list is created when missing, so the Add below has a target.
            if (runningMeeting.Decisions == null)
            {
                runningMeeting.Decisions = new List<MeetingDecision>();
            }
            if (newdecision != null)
            {
                runningMeeting.Decisions.Add((MeetingDecision)newdecision);
                runningMeeting.Notify();
            }
            StateHasChanged();
        }

        private async Task AddAction()
        {
            // Passes the running meeting to the picker. A non-null result only triggers Notify;
            // this method does not add the result to runningMeeting.
            var newactionitem = await dialogService.OpenAsync<ActionItemsPicker>($"{Loc["AddActionItems"]}"
                                          , new Dictionary<string, object>() { { "runningMeeting", runningMeeting } });

            if (newactionitem!=null)
            {
                runningMeeting.Notify();
            }

            StateHasChanged();
        }

        private async Task FinalizeBinder()
        {
            var drive = await _graph.Me.Drive.GetAsync();

            // binderdocId is the item SaveBinder last uploaded, and this method reads that item's
            // content.
            var driveContent = _graph.Drives[drive.Id].Items[runningMeeting.binderdocId].Content;

            // The format query parameter asks Graph for the content converted to PDF instead of
            // the stored .docx bytes.
            Action<Microsoft.Kiota.Abstractions.RequestConfiguration<ContentRequestBuilder.ContentRequestBuilderGetQueryParameters>> config = (requestConfiguration =>
                requestConfiguration.QueryParameters.Format = "pdf");
                

            var documentstream = await driveContent.GetAsync(config);

            using (var ms = new MemoryStream())
            {
                await documentstream.CopyToAsync(ms);

                // The PDF is copied fully into memory because FileAttachment carries its content
                // as a byte array.
                FileAttachment attachment = new FileAttachment
                {
                    Name = "MeetingBinder.PDF",
                    ContentBytes = ms.ToArray()
                };

                // Attaches the PDF to the calendar event itself.
                await _graph.Me.Events[runningMeeting.meetingId].Attachments.PostAsync(attachment);          
            }

            // Once the .docx is deleted, the PDF on the event is what remains. BinderFinalized
            // then drops the Finalize entry from the post-meeting submenu.
            await _graph.Drives[drive.Id].Items[runningMeeting.binderdocId].DeleteAsync();
            runningMeeting.BinderFinalized = true;
            runningMeeting.Notify();
        }

        private async Task UpdateMeetingDescription()
        {
            // descriptionUpdated gates the whole method, so the description is rewritten at most
            // once per meeting state; later clicks do nothing.
            bool canUpdateMeetingDescription = runningMeeting.descriptionUpdated;

            if (!canUpdateMeetingDescription)
            {
                var thiseventoriginal = await _graph.Me.Events[runningMeeting.meetingId].GetAsync();

                var sb = new System.Text.StringBuilder();

                // An event with no body is treated as an empty HTML document, which the html
                // branch can parse.
                if (thiseventoriginal.Body == null)
                {
                    thiseventoriginal.Body = new ItemBody { Content = "<body></body>", ContentType = Microsoft.Graph.Models.BodyType.Html };
                }


                Console.WriteLine(thiseventoriginal.Body.ContentType.ToString());

                // The lowercased name of the content type picks the branch. Text builds plain
                // lines and Html builds headings and lists. Any other value leaves the builder
                // empty.
                switch (thiseventoriginal.Body.ContentType.ToString().ToLowerInvariant())
                {
                    case "text":

                        // Each non-empty section becomes a heading line, one "- " line per entry
                        // and a blank line. The original body follows unchanged.
                        if (runningMeeting.MeetingAgenda != null && runningMeeting.MeetingAgenda.Count > 0)
                        {

                            sb.AppendLine("Agenda");
                            foreach (MeetingAgendaItems agendaItem in runningMeeting.MeetingAgenda)
                            {
                                sb.AppendLine($"- {agendaItem.Title} - {agendaItem.estStartTime}");
                            }
                            sb.AppendLine("");
                        }

                        if (runningMeeting.ActionItems != null && runningMeeting.ActionItems.Count > 0)
                        {

                            sb.AppendLine("Action Items");
                            foreach (ZenleRenTask task in runningMeeting.ActionItems)
                            {
                                // Due dates are converted to local time and shown as a short date.
                                sb.AppendLine($"- {task.title} [{task.dueDateTime.ToLocalTime().ToShortDateString()}]");

                            }
                            sb.AppendLine("");

                        }

                        if (runningMeeting.Decisions != null && runningMeeting.Decisions.Count > 0)
                        {
                            sb.AppendLine("Decisions");
                            foreach (MeetingDecision decision in runningMeeting.Decisions)
                            {
                                sb.AppendLine($"- {decision.Title} [{decision.Status}]");

                            }
                            sb.AppendLine("");

                        }

                        sb.AppendLine(thiseventoriginal.Body.Content);

                        break;
                    case "html":
                        Console.WriteLine("Html");
                        if (runningMeeting.MeetingAgenda != null && runningMeeting.MeetingAgenda.Count > 0)
                        {

                            sb.AppendLine($"<h1>{Loc["Agenda"]}</h1>");
                            sb.AppendLine("<ul>");

                            foreach (MeetingAgendaItems agendaItem in runningMeeting.MeetingAgenda)
                            {
                                sb.AppendLine($"<li>{agendaItem.Title} - {agendaItem.estStartTime}</li>");
                            }
                            sb.AppendLine("</ul><br/>");
                        }

                        if (runningMeeting.ActionItems != null && runningMeeting.ActionItems.Count > 0)
                        {
                            sb.AppendLine($"<h1>{Loc["ActionItems"]}</h1>");
                            sb.AppendLine("<ul>");
                            foreach (var task in runningMeeting.ActionItems)
                            {
                                sb.AppendLine($"<li>{task.title} [{task.dueDateTime.ToLocalTime().ToShortDateString()}]</li>");

                            }
                            sb.AppendLine("</ul><br/>");


                        }

                        if (runningMeeting.Decisions != null && runningMeeting.Decisions.Count > 0)
                        {
                            sb.AppendLine("<h1>Decisions</h1>");

                            sb.AppendLine("<ul>");
                            foreach (var decision in runningMeeting.Decisions)
                            {
                                sb.AppendLine($"<li>{decision.Title} [{decision.Status}]</li>");

                            }
                            sb.AppendLine("</ul><br/>");
                        }

                        // The original HTML is parsed, and only the inner text of its body element
                        // is kept, so the original markup is not carried over. If there is no body
                        // element, SelectSingleNode returns null and the catch drops the original
                        // text.
                        var eventnode = new HtmlAgilityPack.HtmlDocument();
                        eventnode.LoadHtml(thiseventoriginal.Body.Content);

                        try
                        {
                            sb.AppendLine(eventnode.DocumentNode.SelectSingleNode("//body").InnerText);
                        }
                        catch
                        { }

                        break;
                    default:

                        break;

                }

                // The patch carries only Body, so no other field of the event changes, and it
                // keeps the event's original content type.
                var newbody = new Event()
                {
                    Body = new ItemBody
                    {
                        Content = sb.ToString(),
                        ContentType = thiseventoriginal.Body.ContentType
                    }

                };

                await _graph.Me.Events[runningMeeting.meetingId].PatchAsync(newbody);                
                // The flag is set only after the PATCH returns, so a failed update leaves the
                // action available.
                runningMeeting.descriptionUpdated = true;

                await runningMeeting.ReloadAsync(_graph);

                _logger.LogInformation("Saved and Reloaded Meeting");
                _logger.LogDebug(sb.ToString());
            }


        }

        /// <summary>
        /// Looks up the state file by name and requests an anonymous, view-only sharing link for
        /// it. If several items share the name, the id of the last match is used.
        /// </summary>
        private async void ShareMeeting()
        {
            var drive = await _graph.Me.Drive.GetAsync();

            bool found = false;

            var children = await _graph.Drives[drive.Id].Items[runningMeeting.MeetingFolderId].Children.GetAsync();

            string fileid = "";

            foreach (DriveItem file in children.Value)
            {
                if (file.Name == "thisMeeting.meetingv1")
                {
                    found = true;
                    fileid = file.Id;
                }
            }

            if (found == true)
            {

                var requestBody = new Microsoft.Graph.Drives.Item.Items.Item.CreateLink.CreateLinkPostRequestBody
                {
                    Type = "view",
                    Password = null,
                    Scope = "anonymous",
                    RetainInheritedPermissions = false,
                };
                await _graph.Drives[drive.Id].Items[fileid].CreateLink.PostAsync(requestBody);           


            }
        }

        private async void ShowQRCode()
        {            
            // Saving first gives FunctionsGuid a value on a meeting that has never been saved, so
            // the URL below carries the endpoint's key.
            await SaveRunningMeeting();

            dialogService.Open<QRCode>($"{this.Loc["JoinMeeting"]}",
                   new Dictionary<string, object>() { { "Url", _navman.BaseUri + "meetingGuest/" + runningMeeting.FunctionsGuid } });                        
        }

        public async Task AddParticipant()
        {
            // The dialog receives both the event id and the running meeting. After it closes,
            // ParticipantAddedHandler refreshes and saves.
            await dialogService.OpenAsync<ZenleRen.Components.Schedule.AddParticipant>($"{Loc["AddParticipant"]}"
                , new Dictionary<string, object>() { { "MeetingId", runningMeeting.meetingId },
                                                                                { "runningMeeting", runningMeeting } });

            ParticipantAddedHandler();

            StateHasChanged();
        }

        private async Task SaveAs(IJSRuntime js, string fileName, byte[] data)
        {
            // Calls the page-level JavaScript function BlazorDownloadFile with the file name and
            // the bytes as Base64. Base64 turns every 3 bytes into 4 characters, so a 3-byte array
            // becomes a 4-character string.
            await js.InvokeAsync<object>(
                "BlazorDownloadFile",
                fileName,
                Convert.ToBase64String(data));
        }

        public async Task DownloadBinder()
        {
            using (MemoryStream mem = new MemoryStream())
            {

                // The document is built on mem inside this using block. Disposing it writes the
                // package into the stream, so the upload and download happen only after the block
                // closes.
                using (WordprocessingDocument wordDocument = WordprocessingDocument.Create(mem, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    MeetingBinder.MeetingTitle = ThisMeeting.Subject;
                    // Graph's Start.DateTime is a string, and Parse gives a DateTime of
                    // Unspecified kind, which ToLocalTime treats as UTC. On a UTC+2 machine, a
                    // start of 14:00 shows as 16:00.
                    DateTime meetingdate = DateTime.Parse(ThisMeeting.Start.DateTime);
                    meetingdate = meetingdate.ToLocalTime();
                    MeetingBinder.MeetingDate = meetingdate.ToString("dddd d MMM yyyy HH:mm");

                    // Creation and modification times are optional, and a missing one prints the
                    // literal "Not available".
                    if (ThisMeeting.CreatedDateTime.HasValue)
                    {
                        // The DateTime of a DateTimeOffset has Unspecified kind, so ToLocalTime
                        // again treats the clock value as UTC.
                        meetingdate = ThisMeeting.CreatedDateTime.Value.DateTime;
                        meetingdate = meetingdate.ToLocalTime();
                        MeetingBinder.CreationDate = meetingdate.ToString("dddd d MMM yyyy HH:mm");
                    }
                    else
                    {
                        MeetingBinder.CreationDate = "Not available";
                    }

                    if (ThisMeeting.LastModifiedDateTime.HasValue)
                    {
                        meetingdate = ThisMeeting.LastModifiedDateTime.Value.DateTime;
                        meetingdate = meetingdate.ToLocalTime();
                        MeetingBinder.ModificationDate = meetingdate.ToString("dddd d MMM yyyy HH:mm");
                    }
                    else
                    {
                        MeetingBinder.ModificationDate = "Not available";
                    }

                    MeetingBinder.MeetingOrganizer = ThisMeeting.Organizer.EmailAddress.Name;

                    // The start is parsed again and assigned to MeetingDate, overwriting the
                    // earlier value with the same formatted text.
                    meetingdate = DateTime.Parse(ThisMeeting.Start.DateTime);
                    meetingdate = meetingdate.ToLocalTime();
                    var scheduledstart = meetingdate.ToString("dddd d MMM yyyy HH:mm");

                    MeetingBinder.MeetingDate = scheduledstart;

                    MeetingBinder.ScheduledStart = scheduledstart;


                    meetingdate = DateTime.Parse(ThisMeeting.End.DateTime);
                    meetingdate = meetingdate.ToLocalTime();
                    var scheduledend = meetingdate.ToString("dddd d MMM yyyy HH:mm");

                    MeetingBinder.ScheduledEnd = scheduledend;

                    // The actual start and end are filled from the scheduled times.
                    MeetingBinder.ActualEnd = MeetingBinder.ScheduledEnd;

                    MeetingBinder.ActualStart = MeetingBinder.ScheduledStart;

                    MeetingBinder.MeetingBody = ThisMeeting.Body.Content;

                    // MeetingBinder is used through its type name, so the values set above are
                    // shared state that CreateParts reads when it writes the document parts.
                    MeetingBinder.CreateParts(wordDocument);
                }

                var documenturl = await SaveBinder(mem, "MeetingBinder.docx");

                // mem.ToArray copies the whole buffer regardless of position, so the browser gets
                // the same bytes that were uploaded.
                await SaveAs(JSRuntime, "MeetingBinder.docx", mem.ToArray());
                // Opens the uploaded copy's web URL in a new browser tab through window.open.
                await JSRuntime.InvokeVoidAsync("open", documenturl, "_blank");
                runningMeeting.Notify();

            }
        }

        public async Task ChooseAgenda()
        {

            await dialogService.OpenAsync<ZenleRen.Components.Schedule.AgendaChooser>($"{Loc["ChooseAgenda"]}"
                , new Dictionary<string, object>() { { "runningMeeting", runningMeeting } });

        }

        public async Task ChooseProject()
        {

            await dialogService.OpenAsync<ZenleRen.Components.Projects.ProjectChooser>($"{Loc["ChooseProject"]}"
                , new Dictionary<string, object>() { { "runningMeeting", runningMeeting } });

        }

        public async Task SetupOnlineMeeting()
        {
            // Reads the event fresh from Graph so the check uses its current IsOnlineMeeting value
            // rather than the cached state.
            var setonlinemeeting = await _graph.Me.Events[runningMeeting.meetingId].GetAsync();

            // A missing value counts as not online, and events that are already online skip the
            // prompt.
            if (!setonlinemeeting.IsOnlineMeeting.HasValue || setonlinemeeting.IsOnlineMeeting.Value == false)
            {
                var retVal = await dialogService.Confirm(Loc["ConfirmOnline"], Loc["SetupOnline"],
                                                 new ConfirmOptions() { OkButtonText = Loc["Yes"], CancelButtonText = Loc["No"] });

                // Confirm yields null when the dialog is dismissed, so only an explicit Yes
                // patches the event.
                if (retVal != null && retVal == true)
                {
                    // The patch sets only the online flag and the Teams for Business provider.
                    var meeting = new Event { IsOnlineMeeting = true, OnlineMeetingProvider = OnlineMeetingProviderType.TeamsForBusiness };

                    await _graph.Me.Events[runningMeeting.meetingId].PatchAsync(meeting);
                    await runningMeeting.ReloadAsync(_graph);
                    runningMeeting.Notify();
                    
                }
            }

        }

        public async Task SendMeetingSummary()
        {
            var thisMeeting = await _graph.Me.Events[runningMeeting.meetingId].GetAsync();
            var attendees = new AttendeeSendList(thisMeeting.Attendees, true);

            // The dialog's result is cast to AttendeeSendList. Each entry with Send set gets its
            // own summary, sent one awaited call at a time.
            AttendeeSendList thisList = await dialogService.OpenAsync<ZenleRen.Components.SendList>($"{Loc["ChooseRecipients"]}"
                                            , new Dictionary<string, object>() { { "AttendeeList", attendees } });

            if (thisList != null)
            {
                foreach (AttendeeSendItem item in thisList.Attendees)
                {
                    if (item.Send)
                    {
                        await MeetingSummary.SendMeetingSummary(runningMeeting, _graph, item.Attendee);
                    }
                }
            }

            notificationService.Notify(new NotificationMessage()
            {
                Severity = NotificationSeverity.Info,
                Summary = Loc["EmailSent"],
                Detail = "",
                Duration = 2000
            });

        }

        private async Task ResetMeeting()
        {
            var confirmed = await dialogService.Confirm(Loc["AreYouSure"], Loc["MenuResetMeeting"],
                                                    new ConfirmOptions() { OkButtonText = Loc["Yes"], CancelButtonText = Loc["No"] });
            // The cast unboxes the nullable result once the null check has passed.
            if (confirmed != null && (bool)confirmed)
            {
                runningMeeting.Status = MeetingStatus.NotStarted;
                // Clears AdditionalNotes in place. Unlike the timer's ResetHandler, no note is
                // written, and nothing here calls SaveRunningMeeting directly.
                runningMeeting.AdditionalNotes.Clear();
                // The scheduled span prints as hours and minutes, so StartDate 09:00 to EndDate
                // 10:30 gives "01:30". The format has no days part, so a 25-hour span prints
                // "01:00".
                runningMeeting.RemainingTime = (runningMeeting.EndDate - runningMeeting.StartDate).ToString("hh\\:mm");
                runningMeeting.Notify();
                StateHasChanged();
            }
        }


        public async Task CancelMeeting()
        {
            // The form's result is the cancellation comment. A null or empty result leaves the
            // event as it is.
            string result = await dialogService.OpenAsync<ZenleRen.Components.Schedule.CancelMeetingForm>($"{Loc["CancelMeeting"]}", null);

            if (!String.IsNullOrEmpty(result))
            {
                var cancelbody = new CancelPostRequestBody
                {
                    Comment = result
                };

                // Graph's cancel action sends the comment with the cancellation to the attendees,
                // and the page then returns to the root.
                await _graph.Me.Events[runningMeeting.meetingId].Cancel.PostAsync(cancelbody);
                _navman.NavigateTo("/", false, false);
            }

        }

        #endregion

        #region Rendering

        /// <summary>
        /// Collapses MeetingStatus into the three menu variants BuildRenderTree distinguishes.
        /// NotStarted, Paused and any other status map to Other.
        /// </summary>
        private enum MenuLayout
        {
            InSession,
            Ended,
            Other
        }

        /// <summary>
        /// Builds the page in code instead of Razor markup. Sequence numbers let Blazor's diff
        /// match frames between renders, and each helper uses its own small constant numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!Ready)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-6 text-truncate");
            builder.OpenElement(4, "h2");
            builder.AddContent(5, ThisMeeting.Subject);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-6 text-truncate");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "style", "float:right;");
            // The header date uses the same parse-then-ToLocalTime conversion as the binder, but
            // with the full month name.
            builder.AddContent(10, DateTime.Parse(ThisMeeting.Start.DateTime).ToLocalTime().ToString("dddd, d MMMM yyyy HH:mm"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "row");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-12 z-10");
            // Status picks the border: green bottom border in session, red when ended, none
            // otherwise.
            switch (runningMeeting.Status)
            {
                case MeetingStatus.InSession:
                    RenderMeetingMenu(builder, "border-4 border-b-emerald-500", MenuLayout.InSession);
                    break;
                case MeetingStatus.Ended:
                    RenderMeetingMenu(builder, "border-4 border-b-red-500", MenuLayout.Ended);
                    break;
                default:
                    RenderMeetingMenu(builder, null, MenuLayout.Other);
                    break;
            }
            builder.CloseElement();
            builder.CloseElement();

            // NotesMinimized picks the layout. When minimized, four cards form a row above the
            // notes, with action items, decisions and files beside them. Otherwise the notes take
            // a wide column next to the timer, and the other cards move below.
            if (runningMeeting.NotesMinimized)
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "row");
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-xl-3 py-2", RenderMeetingTimer);
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-xl-3 py-2", RenderAgendaCard);
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-xl-3 py-2", RenderProjectCard);
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-xl-3 py-2", RenderParticipantsCard);
                builder.CloseElement();

                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "row");
                RenderColumn(builder, "col-xl-6 col-lg-12 py-2", RenderNotesCard);
                // The right-hand column nests its own rows: action items and decisions side by
                // side, then the file explorer at full width.
                RenderColumn(builder, "col-xl-6 col-lg-12", column =>
                {
                    column.OpenElement(0, "div");
                    column.AddAttribute(1, "class", "row");
                    RenderColumn(column, "col-12 col-sm-12 col-md-6 col-lg-6 col-xl-6 py-2", RenderActionItemsCard);
                    RenderColumn(column, "col-12 col-sm-12 col-md-6 col-lg-6 col-xl-6 py-2", RenderDecisionsCard);
                    column.CloseElement();
                    column.OpenElement(2, "div");
                    column.AddAttribute(3, "class", "row");
                    RenderColumn(column, "col-12 py-2", RenderFileExplorer);
                    column.CloseElement();
                });
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "row");
                // The extra inline style makes this column a flex container that stacks its
                // children in reverse order.
                RenderColumn(builder, "col-12 col-sm-12 col-md-12 col-xl-9 py-2", RenderNotesCard, "display:flex; flex-direction:column-reverse;");
                RenderColumn(builder, "col-12 col-sm-12 col-md-12 col-xl-3 py-2", RenderMeetingTimer);
                builder.CloseElement();

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "row");
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-lg-4 col-xl-4 py-2", RenderAgendaCard);
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-lg-4 col-xl-4 py-2", RenderProjectCard);
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-lg-4 col-xl-4 py-2", RenderParticipantsCard);
                builder.CloseElement();

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "row");
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-lg-3 col-xl-3 py-2", RenderActionItemsCard);
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-lg-3 col-xl-3 py-2", RenderDecisionsCard);
                RenderColumn(builder, "col-12 col-sm-12 col-md-6 col-lg-6 col-xl-6 py-2", column =>
                {
                    // In this layout the file explorer sits inside an ErrorBoundary, so an
                    // exception it throws while rendering shows the boundary's error content
                    // instead of failing the whole page.
                    column.OpenComponent<Microsoft.AspNetCore.Components.Web.ErrorBoundary>(0);
                    column.AddAttribute(1, "ChildContent", (RenderFragment)RenderFileExplorer);
                    column.CloseComponent();
                });
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Wraps the content delegate in a div with the given classes. The style attribute is added
        /// only when a style is passed.
        /// </summary>
        private static void RenderColumn(RenderTreeBuilder builder, string cssClass, Action<RenderTreeBuilder> content, string style = null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            if (style != null)
            {
                builder.AddAttribute(2, "style", style);
            }
            content(builder);
            builder.CloseElement();
        }

        private void RenderMeetingMenu(RenderTreeBuilder builder, string cssClass, MenuLayout layout)
        {
            builder.OpenElement(0, "div");
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            builder.OpenComponent<RadzenMenu>(2);
            // Each click is routed to MenuHandler with the clicked item's event args.
            builder.AddAttribute(3, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, args => MenuHandler(args)));
            // The menu items are rebuilt from the current status and layout each time the menu's
            // content renders.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(items => RenderMenuItems(items, layout)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderMenuItems(RenderTreeBuilder builder, MenuLayout layout)
        {
            // Preparation items appear only before the meeting starts.
            if (runningMeeting.Status == MeetingStatus.NotStarted)
            {
                RenderSubMenu(builder, Loc["MenuPreparation"], "update", items =>
                {
                    RenderMenuItem(items, Loc["MenuGetBinder"], "get-binder", "perm_media");
                    RenderMenuItem(items, Loc["MenuInviteParticipants"], "add-participant", "person_add");
                    RenderMenuItem(items, Loc["MenuChooseAgenda"], "choose-agenda", "attach_file");
                    RenderMenuItem(items, Loc["MenuChooseProject"], "choose-project", "grading");
                    RenderMenuItem(items, Loc["MenuSetupOnlineMeeting"], "setup-online-meeting", "phonelink_setup");
                    RenderMenuItem(items, Loc["MenuMeetingQRCode"], "qrcode", "qr_code");
                });
            }

            // BuildRenderTree passes InSession whenever Status is InSession, so layout is never
            // Other inside this block. Both guarded items are therefore added, and the reset entry
            // carries the value resetmeeting.
            if (runningMeeting.Status == MeetingStatus.InSession)
            {
                RenderSubMenu(builder, Loc["MenuInMeeting"], "payment", items =>
                {
                    if (layout != MenuLayout.Other)
                    {
                        RenderMenuItem(items, Loc["MenuNextAgendaItem"], "next-agenda-item", "next_plan");
                    }
                    RenderMenuItem(items, Loc["MenuAddDecision"], "add-decision", "add_task");
                    RenderMenuItem(items, Loc["MenuAddAction"], "add-action", "queue");
                    if (layout != MenuLayout.Other)
                    {
                        RenderMenuItem(items, Loc["MenuAddNote"], "add-note", "playlist_add");
                    }
                    RenderMenuItem(items, Loc["MenuResetMeeting"], layout == MenuLayout.Other ? "reset-meeting" : "resetmeeting", "reset_tv");
                    RenderMenuItem(items, Loc["MenuMeetingQRCode"], "qrcode", "qr_code");
                });
            }

            // The participants submenu is added in every status.
            RenderSubMenu(builder, Loc["MenuParticipants"], "people", items =>
            {
                RenderMenuItem(items, Loc["MenuAdd"], "add-participant", "person_add");
                RenderMenuItem(items, Loc["MenuGetBinder"], "get-binder", "perm_media");
                RenderMenuItem(items, Loc["UpdateDescription"], "send-description", "forward_to_inbox");
                RenderMenuItem(items, Loc["CancelMeeting"], "cancel-meeting", "close");
            });

            // Inside this block layout is always Ended. Send Notes gets the value sendnotes, the
            // else branch adds Get Binder once the binder is finalized, and the revoke and reset
            // entries are added.
            if (runningMeeting.Status == MeetingStatus.Ended)
            {
                RenderSubMenu(builder, Loc["MenuPostMeeting"], "account_box", items =>
                {
                    RenderMenuItem(items, Loc["MenuSendNotes"], layout == MenuLayout.Ended ? "sendnotes" : null, "speaker_notes");
                    if (!runningMeeting.BinderFinalized)
                    {
                        RenderMenuItem(items, Loc["MenuGetBinder"], "get-binder", "perm_media");
                        RenderMenuItem(items, Loc["MenuFinalizeBinder"], "finalize-binder", "card_giftcard");
                    }
                    else if (layout != MenuLayout.InSession)
                    {
                        RenderMenuItem(items, Loc["MenuGetBinder"], "get-binder", "perm_media");
                    }

                    if (layout != MenuLayout.InSession)
                    {
                        // Rendered with no Value and with Visible set to false, so it is never
                        // shown or dispatched.
                        RenderMenuItem(items, Loc["MenuRevokeAccess"], null, "remove_moderator", false);
                        RenderMenuItem(items, Loc["MenuResetMeeting"], layout == MenuLayout.Ended ? "resetmeeting" : null, "redo");
                    }
                });
            }
        }

        /// <summary>
        /// A parent entry with text, an icon and nested items; no Value is set on it.
        /// </summary>
        private static void RenderSubMenu(RenderTreeBuilder builder, string text, string icon, RenderFragment childContent)
        {
            builder.OpenComponent<RadzenMenuItem>(0);
            builder.AddAttribute(1, "Text", text);
            builder.AddAttribute(2, "Icon", icon);
            builder.AddAttribute(3, "ChildContent", childContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Value is left unset when null, and Visible defaults to true.
        /// </summary>
        private static void RenderMenuItem(RenderTreeBuilder builder, string text, string value, string icon, bool visible = true)
        {
            builder.OpenComponent<RadzenMenuItem>(0);
            builder.AddAttribute(1, "Text", text);
            if (value != null)
            {
                builder.AddAttribute(2, "Value", value);
            }
            builder.AddAttribute(3, "Icon", icon);
            builder.AddAttribute(4, "Visible", visible);
            builder.CloseComponent();
        }

        private void RenderMeetingTimer(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ZenleRen.Components.Schedule.MeetingTimer>(0);
            // The timer receives the parsed start and end without a ToLocalTime call. It reports
            // start, end, pause and clicks back to this page's handlers.
            builder.AddAttribute(1, "StartTime", DateTime.Parse(ThisMeeting.Start.DateTime));
            builder.AddAttribute(2, "EndTime", DateTime.Parse(ThisMeeting.End.DateTime));
            builder.AddAttribute(3, "Started", EventCallback.Factory.Create<DateTime>(this, StartedHandler));
            builder.AddAttribute(4, "Ended", EventCallback.Factory.Create<TimeSpan>(this, EndedHandler));
            builder.AddAttribute(5, "Paused", EventCallback.Factory.Create<TimeSpan>(this, PausedHandler));
            builder.AddAttribute(6, "MeetingClick", EventCallback.Factory.Create<TimeSpan>(this, ClickHandler));
            builder.AddAttribute(7, "runningMeeting", runningMeeting);
            builder.CloseComponent();
        }

        private void RenderAgendaCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ZenleRen.Components.Schedule.MeetingAgendaCard>(0);
            // Choosing an agenda in the card logs a note and awaits a save through
            // RunningAgendaChangedHandler.
            builder.AddAttribute(1, "AgendaChosen", EventCallback.Factory.Create<Agenda>(this, RunningAgendaChangedHandler));
            builder.AddAttribute(2, "runningMeeting", runningMeeting);
            builder.CloseComponent();
        }

        private void RenderProjectCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ZenleRen.Components.Projects.MeetingProjectCard>(0);
            builder.AddAttribute(1, "runningMeeting", runningMeeting);
            builder.CloseComponent();
        }

        private void RenderParticipantsCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ZenleRen.Components.Schedule.ParticipantsCard>(0);
            builder.AddAttribute(1, "ParticipantAdded", EventCallback.Factory.Create(this, ParticipantAddedHandler));
            builder.AddAttribute(2, "runningMeeting", runningMeeting);
            builder.CloseComponent();
        }

        private void RenderNotesCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ZenleRen.Components.Schedule.MeetingNotesCard>(0);
            builder.AddAttribute(1, "SizeChanged", EventCallback.Factory.Create<bool>(this, SizeChangedHandler));
            builder.AddAttribute(2, "NotesChanged", EventCallback.Factory.Create<string>(this, NotesChangedHandler));
            // The notes are passed both on their own and as part of runningMeeting.
            builder.AddAttribute(3, "Notes", runningMeeting.Notes);
            builder.AddAttribute(4, "runningMeeting", runningMeeting);
            builder.CloseComponent();
        }

        private void RenderActionItemsCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ZenleRen.Components.ActionItems.MeetingActionItemsCard>(0);
            builder.AddAttribute(1, "runningMeeting", runningMeeting);
            builder.CloseComponent();
        }

        private void RenderDecisionsCard(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ZenleRen.Components.MeetingDecisionsCard>(0);
            builder.AddAttribute(1, "runningMeeting", runningMeeting);
            builder.CloseComponent();
        }

        private void RenderFileExplorer(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ZenleRen.Components.Files.FileExplorer>(0);
            builder.AddAttribute(1, "Meeting", ThisMeeting);
            builder.AddAttribute(2, "GraphService", _graph);
            // This is the only callback that sets the meeting folder id, through
            // MeetingFolderFoundHandler.
            builder.AddAttribute(3, "MeetingFolderFound", EventCallback.Factory.Create<DriveItem>(this, MeetingFolderFoundHandler));
            builder.CloseComponent();
        }

        #endregion
    }
}
