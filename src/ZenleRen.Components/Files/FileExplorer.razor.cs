/*
 * Finds or creates a folder in the user's drive root for one meeting and tells the parent about
 * it. It then loads that folder's children, all through the given GraphServiceClient.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Graph.Models;
using ZenleRen365.Shared;

namespace ZenleRen.Components.Files
{
    public partial class FileExplorer
    {
        [Parameter] public Event Meeting { get; set; }
        [Parameter] public Microsoft.Graph.GraphServiceClient GraphService { get; set; }
        [Parameter] public EventCallback<DriveItem> MeetingFolderFound { get; set; }
        [Inject] private IStringLocalizer<zenleRen365Strings> Loc { get; set; }
        private DriveItem folder;
        private List<DriveItem> files;

        /// <summary>Finds the meeting's folder in the drive's root, or makes it, then lists its files</summary>
        protected override async Task OnInitializedAsync()
        {
            var drive = await GraphService.Me.Drive.GetAsync(c => c.QueryParameters.Expand = new[] { "root($expand=children)" });
            // The name is the subject, a space, then the start as year-month-day hour.minute.
            // Start.DateTime is parsed as it stands, with no time-zone conversion.
            var name = $"{Meeting.Subject} {DateTime.Parse(Meeting.Start.DateTime):yyyy-MM-dd HH.mm}";
            // Only a folder with exactly that name matches, so a file of the same name is passed
            // over. With no match, a new folder is posted under root.
            folder = drive.Root.Children?.FirstOrDefault(c => c.Name == name && c.Folder != null)
                ?? await GraphService.Drives[drive.Id].Items[drive.Root.Id].Children.PostAsync(new DriveItem { Name = name, Folder = new Folder() });
            await MeetingFolderFound.InvokeAsync(folder);
            files = (await GraphService.Drives[drive.Id].Items[folder.Id].Children.GetAsync()).Value;
        }
    }
}
