using MForce365.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen.Blazor;

namespace ValdaDex.Pages
{

    public partial class MeetingNotes
    {
        [Inject]
        private IStringLocalizer<mForce365Strings> Loc { get; set; }

    }

}
