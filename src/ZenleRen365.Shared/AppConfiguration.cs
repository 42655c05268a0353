/*
 * App-wide settings and the current theme name, both registered as singletons, so every component
 * reads and changes the same values.
 */
namespace ZenleRen365.Shared
{
    /// <summary>Feature toggles and behaviour switches of the app, set on the Settings page</summary>
    public class AppConfiguration
    {
        public bool ActionItems { get; set; } = true;
        public bool ActiveMeeting { get; set; } = true;
        public bool Agendas { get; set; } = true;
        public bool Calendar { get; set; } = true;
        public bool Dashboard { get; set; } = true;
        public bool Meetings { get; set; } = true;
        /// <summary>
        /// Unlike most switches here, Organizations, Partners and Administration start off.
        /// </summary>
        public bool Organizations { get; set; }
        public bool Partners { get; set; }
        public bool Teams { get; set; } = true;
        public bool Projects { get; set; } = true;
        public bool Administration { get; set; }
        /// <summary>
        /// When true, an action item created in the picker is added to the running meeting at once.
        /// </summary>
        public bool AddActionItemsToMeetingAutomatically { get; set; }
        public bool MeetingNotesChatMode { get; set; }
    }

    public class ThemeState
    {
        /// <summary>
        /// The theme name starts as "default".
        /// </summary>
        public string CurrentTheme { get; set; } = "default";
    }
}
