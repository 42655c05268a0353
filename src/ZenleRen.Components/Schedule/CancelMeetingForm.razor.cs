/*
 * Dialog form holding only a free-text comment, the dialog service and the localizer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class CancelMeetingForm
    {
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private string comment;
    }
}
