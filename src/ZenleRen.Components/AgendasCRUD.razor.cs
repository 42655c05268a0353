/*
 * Page to list, create, edit and delete the user's saved agendas. All agendas load at once, and
 * every save or delete writes the whole list back through Agenda.SaveAllAsync.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using ZenleRen365.Shared;

namespace ZenleRen.Components
{
    public partial class AgendasCRUD
    {
        [Inject] private Microsoft.Graph.GraphServiceClient _graph { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private List<Agenda> agendas;
        private Agenda editing;
        /// <summary>
        /// The agenda being replaced, or null for a new one; Save uses it to find the slot.
        /// </summary>
        private Agenda original;

        protected override async Task OnInitializedAsync()
        {
            agendas = await Agenda.LoadAllAsync(_graph);
        }

        /// <summary>Edits a copy of the agenda (a new one when null), so Cancel leaves the list as it was</summary>
        private void Edit(Agenda agenda)
        {
            original = agenda;
            editing = new Agenda { Name = agenda?.Name, Items = agenda?.Items.Select(i => new MeetingAgendaItems { Title = i.Title, Minutes = i.Minutes }).ToList() ?? new() };
        }

        private async Task Save(Agenda agenda)
        {
            // IndexOf compares by reference. It gives -1 when original is null, so a new agenda is
            // appended while an edited copy takes its original's place.
            var index = agendas.IndexOf(original);
            if (index < 0)
            {
                agendas.Add(agenda);
            }
            else
            {
                agendas[index] = agenda;
            }
            await Agenda.SaveAllAsync(_graph, agendas);
            // Clearing editing closes the form only once the save has finished; if the save
            // throws, the form stays open.
            editing = null;
        }

        private async Task Delete(Agenda agenda)
        {
            agendas.Remove(agenda);
            await Agenda.SaveAllAsync(_graph, agendas);
        }
    }
}
