/*
 * Card for the running meeting's decisions, with a GuestMode flag set by the parent page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    public partial class MeetingDecisionsCard
    {
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Parameter] public bool GuestMode { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
    }
}
