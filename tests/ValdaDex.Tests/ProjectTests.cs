/*
 * Works the Projects list and the Project board against Planner plans, buckets and tasks in the
 * in-memory store. PlanAsync creates a plan for the first seeded group, with its buckets added the
 * way the board adds them. Buckets reads the board's bucket headings left to right, and ClickIcon
 * presses a named icon in one bucket. ProjectListTests fills the store with 26 plans to check
 * paging, sorting and filtering.
 */
using System.Text.Json.Nodes;
using Bunit;
using Microsoft.Graph.Models;
using ValdaDex.Pages;

namespace ValdaDex.Tests
{
    public class ProjectTests(StandIn standIn) : AppTest(standIn)
    {
        private string GroupId => (string)Store.Groups[0]["id"];

        /// <summary>
        /// Posts the buckets last to first and inserts each at the front, so the returned list
        /// keeps the order given: for A, B, C it posts C, B, A and returns A, B, C, the order the
        /// board shows.
        /// </summary>
        private async Task<(PlannerPlan, List<PlannerBucket>)> PlanAsync(params string[] buckets)
        {
            var plan = await Graph.Planner.Plans.PostAsync(new PlannerPlan { Owner = GroupId, Title = "Falcon board" });
            var made = new List<PlannerBucket>();
            foreach (var name in buckets.Reverse())
            {
                // As the board adds them: each one first
                made.Insert(0, await Graph.Planner.Buckets.PostAsync(new PlannerBucket { PlanId = plan.Id, Name = name, OrderHint = " !" }));
            }
            return (plan, made);
        }

        private static string[] Buckets(IRenderedComponent<Project> board) => board.FindAll(".drop-target h4").Select(h => h.TextContent).ToArray();

        /// <summary>
        /// Finds the bucket by its heading, then the first icon in it whose text is the icon's
        /// name.
        /// </summary>
        private static void ClickIcon(IRenderedComponent<Project> board, string bucket, string icon) =>
            board.FindAll(".drop-target").First(t => t.QuerySelector("h4").TextContent == bucket).QuerySelectorAll("i").First(i => i.TextContent == icon).Click();

        [Fact]
        public void A_new_project_is_a_plan_of_the_chosen_group_even_where_two_groups_share_its_name_and_joins_the_list()
        {
            // A second group with the same display name, so only the group's id tells the two
            // apart.
            Store.Groups.Add(new JsonObject { ["id"] = "second-falcon", ["displayName"] = "Falcon Launch", ["members"] = new JsonArray() });
            _ = Dialogs;
            var page = Render<Projects>();
            Click(page, "Create new");

            Dialogs.WaitForElement("input[name=Title]").Change("Falcon launch plan");
            // Last picks the second of the two same-named entries; the plan's owner must then be
            // that group's id.
            Dialogs.FindAll("li").Last(li => li.TextContent == "Falcon Launch").Click();
            Dialogs.Find("form").Submit();

            page.WaitForAssertion(() => Assert.Contains("Falcon launch plan", page.Markup));
            Assert.Equal("second-falcon", (string)Store.Plans.Single(p => (string)p["title"] == "Falcon launch plan")["owner"]);
        }

        [Fact]
        public async Task A_bucket_added_on_the_board_is_in_the_plan_and_a_dropped_task_takes_the_bucket_it_lands_on()
        {
            var (plan, buckets) = await PlanAsync("To do");
            await Graph.Planner.Tasks.PostAsync(new PlannerTask { PlanId = plan.Id, BucketId = buckets[0].Id, Title = "Write the press release" });
            _ = Dialogs;
            var board = Render<Project>(p => p.Add(b => b.projectid, plan.Id));

            Click(board, "Add new bucket");
            Dialogs.WaitForElement("input[name=Title]").Change("Done");
            Click(Dialogs, "Save");
            // A bucket added on the board comes first, before To do.
            board.WaitForAssertion(() => Assert.Equal(new[] { "Done", "To do" }, Buckets(board)));
            // The plan's only task is dragged onto the Done bucket.
            board.Find("[draggable]").DragStart();
            board.FindAll(".drop-target").First(t => t.TextContent.Contains("Done")).Drop();

            var done = (string)Store.Buckets.Single(b => (string)b["name"] == "Done")["id"];
            // The drop writes the new bucket id to the stored task.
            Eventually(() => Assert.Equal(done, (string)Store.Tasks.Single()["bucketId"]));

            // Edited on the board, with its due date cleared
            board.Find(".rz-card .rz-card").DoubleClick();
            Dialogs.WaitForElement("textarea[name=Title]").Change("Send the press release");
            // The emptied date input clears the due date, and the save must still go through with
            // the new title.
            Dialogs.Find("input[type=date]").Change("");
            Click(Dialogs, "Save");
            Eventually(() => Assert.Equal("Send the press release", (string)Store.Tasks.Single()["title"]));
        }

        [Fact]
        public async Task Buckets_move_right_and_left_and_a_deleted_bucket_takes_its_tasks()
        {
            var (plan, buckets) = await PlanAsync("A", "B", "C");
            await Graph.Planner.Tasks.PostAsync(new PlannerTask { PlanId = plan.Id, BucketId = buckets[1].Id, Title = "Book the venue" });
            _ = Dialogs;
            var board = Render<Project>(p => p.Add(b => b.projectid, plan.Id));
            board.WaitForAssertion(() => Assert.Equal(new[] { "A", "B", "C" }, Buckets(board)));

            // A forward arrow swaps a bucket with its right neighbour: A, B, C becomes B, A, C;
            // C's back arrow then gives B, C, A.
            ClickIcon(board, "A", "arrow_forward");
            board.WaitForAssertion(() => Assert.Equal(new[] { "B", "A", "C" }, Buckets(board)));
            ClickIcon(board, "C", "arrow_back");
            board.WaitForAssertion(() => Assert.Equal(new[] { "B", "C", "A" }, Buckets(board)));

            // B holds the plan's one task; confirming its deletion leaves C, A and no tasks in the
            // store.
            ClickIcon(board, "B", "delete");
            Click(Dialogs, "Yes");
            board.WaitForAssertion(() => Assert.Equal(new[] { "C", "A" }, Buckets(board)));
            Eventually(() => Assert.Empty(Store.Tasks));
        }
    }

    public class ProjectListTests(StandIn standIn) : AppTest(standIn)
    {
        [Fact]
        public async Task The_project_list_shows_a_page_of_25_of_all_the_plans_sorts_by_name_and_filters()
        {
            // Three named plans and Zulu 01 to Zulu 23 make 26, one more than a page holds.
            foreach (var title in new[] { "Bravo", "Alpha", "Charlie" }.Concat(Enumerable.Range(1, 23).Select(n => $"Zulu {n:00}")))
            {
                await Graph.Planner.Plans.PostAsync(new PlannerPlan { Owner = (string)Store.Groups[0]["id"], Title = title });
            }
            var page = Render<Projects>();
            string[] Rows() => page.FindAll("p[style='cursor:pointer;']").Select(p => p.TextContent).ToArray();
            page.WaitForAssertion(() => Assert.Equal(25, Rows().Length));
            // Zulu 23, posted last, is left off the first page.
            Assert.DoesNotContain("Zulu 23", Rows());
            Assert.Contains("26 items", page.Find(".rz-pager-summary").TextContent);

            // Sorting by Name puts Alpha, Bravo and Charlie first and leaves Zulu 23, the 26th by
            // name, alone on page two.
            page.FindAll("th div").First(d => d.TextContent.Contains("Name")).Click();
            page.WaitForAssertion(() => Assert.Equal(new[] { "Alpha", "Bravo", "Charlie" }, Rows().Take(3)));
            page.Find(".rz-pager-next").Click();
            page.WaitForAssertion(() => Assert.Equal(new[] { "Zulu 23" }, Rows()));

            // The Title filter matches contained text: rav matches only Bravo.
            page.Find("input[id$=Title]").Change("rav");
            page.WaitForAssertion(() => Assert.Equal(new[] { "Bravo" }, Rows()));
            page.Find("input[id$=Title]").Change("");
            // Clearing the filter brings back a full page of 25.
            page.WaitForAssertion(() => Assert.Equal(25, Rows().Length));
        }
    }
}
