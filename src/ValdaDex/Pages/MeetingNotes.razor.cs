/*
 * Supplies the MeetingNotes component with an injected localizer for its shared string resources.
 */
using ZenleRen365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen.Blazor;

namespace ValdaDex.Pages
{

    public partial class MeetingNotes
    {
        [Inject]
        private IStringLocalizer<zenleRen365Strings> Loc { get; set; }

    }

}
