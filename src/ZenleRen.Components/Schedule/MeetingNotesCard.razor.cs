/*
 * Notes card of the running meeting, with two ways to add text. Editing the notes writes them
 * straight to the meeting and raises NotesChanged. SendMessage, used in chat mode, adds the typed
 * text as an encoded paragraph authored by the signed-in user. The Notes parameter seeds the local
 * copy each time the parent passes parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class MeetingNotesCard
    {
        [Parameter] public string Notes { get; set; }
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Parameter] public bool GuestMode { get; set; }
        [Parameter] public EventCallback<string> NotesChanged { get; set; }
        [Parameter] public EventCallback<bool> SizeChanged { get; set; }
        [CascadingParameter] private Task<AuthenticationState> AuthenticationStateTask { get; set; }
        [Inject] private AppConfiguration _config { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private string notes;
        private string message;

        protected override void OnParametersSet()
        {
            // Runs on every parameter set, so when the parent re-renders, notes is reset to Notes.
            notes = Notes;
        }

        private async Task OnNotesChanged(string value)
        {
            runningMeeting.Notes = value;
            await NotesChanged.InvokeAsync(value);
        }

        /// <summary>Chat mode: the message joins the meeting's notes as an entry of the signed-in user</summary>
        private async Task SendMessage()
        {
            // Empty or blank messages are ignored and the box keeps its text.
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            var user = (await AuthenticationStateTask).User;
            // Encoding keeps typed markup as text, e.g. "a<b" becomes "a&lt;b". The author is null
            // if the identity has no name.
            runningMeeting.AddNote($"<p>{System.Net.WebUtility.HtmlEncode(message)}</p>", user.Identity?.Name);
            message = "";
            // NotesChanged gets the meeting's Notes as they stand after AddNote, not the message
            // alone.
            await NotesChanged.InvokeAsync(runningMeeting.Notes);
        }
    }
}
