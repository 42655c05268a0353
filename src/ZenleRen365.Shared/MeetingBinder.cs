/*
 * Writes the meeting binder into a Word document. The body has the bold title, a labelled line per
 * detail, and the meeting body reduced to plain text, and it becomes the document's main part.
 * Values come from static properties that the caller sets before CreateParts, so they are shared
 * by every caller and stay until overwritten.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace ZenleRen365.Shared
{
    /// <summary>The meeting binder: the meeting's details, written into a Word document</summary>
    public static class MeetingBinder
    {
        public static string MeetingTitle { get; set; }
        public static string MeetingDate { get; set; }
        public static string CreationDate { get; set; }
        public static string ModificationDate { get; set; }
        public static string MeetingOrganizer { get; set; }
        public static string ScheduledStart { get; set; }
        public static string ScheduledEnd { get; set; }
        public static string ActualStart { get; set; }
        public static string ActualEnd { get; set; }
        public static string MeetingBody { get; set; }

        public static void CreateParts(WordprocessingDocument document)
        {
            var body = new Body();
            body.Append(Line(MeetingTitle, true));
            // Labels appear in this fixed order; a null value prints as the label with nothing
            // after the colon.
            foreach (var (label, value) in new[]
            {
                ("Date", MeetingDate), ("Organizer", MeetingOrganizer), ("Scheduled start", ScheduledStart),
                ("Scheduled end", ScheduledEnd), ("Actual start", ActualStart), ("Actual end", ActualEnd),
                ("Created", CreationDate), ("Modified", ModificationDate)
            })
            {
                body.Append(Line($"{label}: {value}", false));
            }

            var html = new HtmlAgilityPack.HtmlDocument();
            // A null body counts as empty. Tags are dropped and entities decoded, so "<p>A &amp;
            // B</p>" becomes "A & B".
            html.LoadHtml(MeetingBody ?? "");
            body.Append(Line(HtmlAgilityPack.HtmlEntity.DeEntitize(html.DocumentNode.InnerText).Trim(), false));

            // An existing main part is reused, but its content is replaced by the new body.
            var mainPart = document.MainDocumentPart ?? document.AddMainDocumentPart();
            mainPart.Document = new Document(body);
            mainPart.Document.Save();
        }

        private static Paragraph Line(string text, bool bold)
        {
            // Preserve keeps leading and trailing spaces that Word would otherwise trim; null text
            // becomes an empty run.
            var run = new Run(new Text(text ?? "") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve });
            if (bold)
            {
                run.PrependChild(new RunProperties(new Bold()));
            }
            return new Paragraph(run);
        }
    }
}
