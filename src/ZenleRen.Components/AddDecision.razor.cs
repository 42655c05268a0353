/*
 * Dialog form for a new meeting decision. The model starts as Agreed, and the status field offers
 * the three fixed values in statuses.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    public partial class AddDecision
    {
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private MeetingDecision model = new() { Status = "Agreed" };
        private readonly string[] statuses = { "Agreed", "Pending", "Rejected" };
    }
}
