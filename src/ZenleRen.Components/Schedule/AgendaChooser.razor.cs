/*
 * Dialog that lists the saved agendas and copies a chosen one into the running meeting, stamping
 * each item with an estimated start.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Radzen;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Schedule
{
    public partial class AgendaChooser
    {
        [Parameter] public IMeeting runningMeeting { get; set; }
        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private List<Agenda> agendas;

        protected override async Task OnInitializedAsync()
        {
            agendas = await Agenda.LoadAllAsync(_graph);
        }

        /// <summary>The meeting's agenda: the chosen items, each starting when the ones before it have run from the meeting's start</summary>
        private void Choose(Agenda agenda)
        {
            var start = runningMeeting.StartDate;
            runningMeeting.MeetingAgenda = agenda.Items.Select(i =>
            {
                var item = new MeetingAgendaItems { Title = i.Title, Minutes = i.Minutes, estStartTime = start };
                // The lambda carries start across items, and ToList runs it once, in order. From
                // 9:00 with items of 15 and 30 minutes, the items start at 9:00 and 9:15.
                start = start.AddMinutes(i.Minutes);
                return item;
            }).ToList();
            // Notify fires only after the new agenda is fully in place, so listeners never see it
            // half-built.
            runningMeeting.Notify();
            dialogService.Close(agenda);
        }
    }
}
