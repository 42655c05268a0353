/*
 * Builds an HTML mail with the meeting's name, agenda, notes, extra notes, decisions and action
 * items. It sends the mail from the signed-in user to one attendee through Graph and keeps a copy
 * in Sent Items. The attendee list types pair each attendee with a flag saying whether they get
 * the summary.
 */
using System.Net;
using System.Text;
using Microsoft.Graph;
using Microsoft.Graph.Me.SendMail;
using Microsoft.Graph.Models;

namespace ZenleRen365.Shared
{
    /// <summary>The summary mail of a meeting: agenda, notes, decisions and action items</summary>
    public static class MeetingSummary
    {
        public static async Task SendMeetingSummary(IMeeting meeting, GraphServiceClient graph, Attendee attendee)
        {
            var sb = new StringBuilder($"<h1>{WebUtility.HtmlEncode(meeting.Name)}</h1>");
            // Each agenda line is the title and the estimated start as hour:minute, so Intro
            // starting at 09:30 becomes "Intro - 09:30".
            List("Agenda", meeting.MeetingAgenda?.Select(a => $"{a.Title} - {a.estStartTime:HH:mm}"), sb);
            // Notes and each additional note go in as they are, without encoding, so they are read
            // as HTML, unlike the name and list lines.
            sb.Append($"<h2>Notes</h2>{meeting.Notes}");
            foreach (var note in meeting.AdditionalNotes ?? new List<AdditionalNote>())
            {
                sb.Append(note.Note);
            }
            List("Decisions", meeting.Decisions?.Select(d => $"{d.Title} [{d.Status}]"), sb);
            List("Action Items", meeting.ActionItems?.Select(t => $"{t.title} [{t.dueDateTime.ToLocalTime().ToShortDateString()}]"), sb);

            await graph.Me.SendMail.PostAsync(new SendMailPostRequestBody
            {
                Message = new Message
                {
                    Subject = $"Meeting summary: {meeting.Name}",
                    Body = new ItemBody { ContentType = BodyType.Html, Content = sb.ToString() },
                    ToRecipients = new List<Recipient> { new Recipient { EmailAddress = attendee.EmailAddress } }
                },
                SaveToSentItems = true
            });
        }

        private static void List(string heading, IEnumerable<string> lines, StringBuilder sb)
        {
            // A null or empty sequence adds nothing, not even the heading.
            if (lines == null || !lines.Any())
            {
                return;
            }
            sb.Append($"<h2>{heading}</h2><ul>");
            foreach (var line in lines)
            {
                sb.Append($"<li>{WebUtility.HtmlEncode(line)}</li>");
            }
            sb.Append("</ul>");
        }
    }

    public class AttendeeSendItem
    {
        public Attendee Attendee { get; set; }
        public bool Send { get; set; }
    }

    /// <summary>The meeting's attendees, each ticked to receive the summary or not</summary>
    public class AttendeeSendList
    {
        public List<AttendeeSendItem> Attendees { get; set; }

        public AttendeeSendList(IEnumerable<Attendee> attendees, bool send)
        {
            // A null attendee sequence gives an empty list, and every item starts with the same
            // send flag.
            Attendees = (attendees ?? Enumerable.Empty<Attendee>()).Select(a => new AttendeeSendItem { Attendee = a, Send = send }).ToList();
        }
    }
}
