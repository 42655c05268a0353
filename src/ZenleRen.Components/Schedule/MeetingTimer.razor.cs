/*
 * Countdown of the running meeting. A remaining time kept on the meeting resumes if it parses;
 * otherwise the scheduled length is used. A one-second timer then takes a second off while the
 * status is InSession and writes the value back to the meeting.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class MeetingTimer
    {
        [Parameter] public DateTime StartTime { get; set; }
        [Parameter] public DateTime EndTime { get; set; }
        [Parameter] public EventCallback<DateTime> Started { get; set; }
        [Parameter] public EventCallback<TimeSpan> Paused { get; set; }
        [Parameter] public EventCallback<TimeSpan> Ended { get; set; }
        [Parameter] public EventCallback<TimeSpan> MeetingClick { get; set; }
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Parameter] public bool GuestMode { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

        private TimeSpan remaining;
        private System.Threading.Timer ticker;

        /// <summary>
        /// Overtime shows with a minus sign, e.g. -90 seconds reads "-00:01:30".
        /// </summary>
        private string RemainingText => (remaining < TimeSpan.Zero ? "-" : "") + remaining.Duration().ToString("hh\\:mm\\:ss");

        protected override void OnParametersSet()
        {
            // The "c" format written by Tick, e.g. "00:42:10", parses back here, so the count
            // survives a re-render.
            remaining = TimeSpan.TryParse(runningMeeting.RemainingTime, out var kept) ? kept : EndTime - StartTime;
            // ??= keeps later parameter updates from starting a second timer.
            ticker ??= new System.Threading.Timer(_ => InvokeAsync(Tick), null, 1000, 1000);
        }

        /// <summary>Counts down while the meeting is in session; holds while it is paused or not running</summary>
        private void Tick()
        {
            // Tick reaches here through InvokeAsync on the renderer's context, so StateHasChanged
            // is allowed.
            if (runningMeeting.Status == MeetingStatus.InSession)
            {
                remaining -= TimeSpan.FromSeconds(1);
                runningMeeting.RemainingTime = remaining.ToString("c");
                StateHasChanged();
            }
        }

        public void Dispose() => ticker?.Dispose();
    }
}
