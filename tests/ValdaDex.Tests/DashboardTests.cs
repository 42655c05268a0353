using Bunit;
using Radzen.Blazor;
using ValdaDex.Pages;
using ZenleRen.Components;

namespace ValdaDex.Tests
{
    public class DashboardTests(StandIn standIn) : AppTest(standIn)
    {
        [Fact]
        public void Dashboard_shows_the_week_the_open_action_items_and_the_user()
        {
            var page = Render<ValdaDex.Pages.Index>();
            page.WaitForAssertion(() =>
            {
                Assert.Contains("Falcon weekly sync", page.Find("a[href^='/Meeting/']").TextContent);
                Assert.Contains("Send the launch budget to finance", page.Markup);
                Assert.Contains("Alex Wilber", page.Markup);
            }, TimeSpan.FromSeconds(10));
            Assert.DoesNotContain("Book the venue", page.Markup);
        }
    }
}
