/*
 * Keeps all of the user's agenda templates as one JSON list in a file at their drive's root, read
 * and written whole through Graph. Loading gives an empty list when the file is absent. Saving
 * creates the file if needed and then replaces its whole content.
 */
using System.Text.Json;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ZenleRen365.Shared
{
    /// <summary>An agenda template: a name and its items, each a title and minutes</summary>
    public class Agenda
    {
        /// <summary>The one file in the user's drive that holds all of the user's agendas</summary>
        public const string FileName = "ZenleRenAgendas.json";

        public string Name { get; set; }
        public List<MeetingAgendaItems> Items { get; set; } = new List<MeetingAgendaItems>();

        public static async Task<List<Agenda>> LoadAllAsync(GraphServiceClient graph)
        {
            var drive = await graph.Me.Drive.GetAsync(c => c.QueryParameters.Expand = new[] { "root($expand=children)" });
            // Only the root's children are searched, and they come from the expanded drive request
            // above.
            var file = drive.Root.Children?.FirstOrDefault(a => a.Name == FileName);
            if (file == null)
            {
                return new List<Agenda>();
            }
            using var stream = await graph.Drives[drive.Id].Items[file.Id].Content.GetAsync();
            return await JsonSerializer.DeserializeAsync<List<Agenda>>(stream);
        }

        public static async Task SaveAllAsync(GraphServiceClient graph, List<Agenda> agendas)
        {
            var drive = await graph.Me.Drive.GetAsync(c => c.QueryParameters.Expand = new[] { "root($expand=children)" });
            var file = drive.Root.Children?.FirstOrDefault(a => a.Name == FileName)
                ?? await graph.Drives[drive.Id].Items[drive.Root.Id].Children.PostAsync(new DriveItem { Name = FileName, File = new FileObject() });
            // The whole list is serialized, so any agenda left out of the list is gone from the
            // file after saving.
            using var stream = new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(agendas));
            await graph.Drives[drive.Id].Items[file.Id].Content.PutAsync(stream);
        }
    }
}
