/*
 * Dialog that takes an AttendeeSendList to show; it holds only that parameter, the dialog service
 * and the localizer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    public partial class SendList
    {
        [Parameter] public AttendeeSendList AttendeeList { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
    }
}
