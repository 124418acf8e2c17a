/*
 * Checks how the services list is filled from found services by setting the form's private
 * readyForInsertion list and calling UpdateUI directly on the form thread, with no network
 * involved.
 */
using System.Collections.Generic;
using System.Reflection;
using Xunit;
using ZeroconfService;

namespace BonjourBrowser.Tests
{
    // The rules that the jobs rest on, where the network cannot reach them.
    public class RuleTests
    {
        [Fact]
        public void ServicesListShowsEachTypeAndNameOnceSortedByType()
        {
            using (var run = new RunningForm())
            {
                run.WaitUntilShown();
                Assert.Equal(new[] { "_http._tcp. | B", "_ipp._tcp. | A" }, run.Get(form =>
                {
                    // Clears the list first, so that only the rows made from this input remain.
                    RunningForm.Find<System.Windows.Forms.ListView>(form, "servicesList").Items.Clear();
                    // Each pair appears twice and the types are out of order, so the expected two
                    // rows show both that duplicates are removed and that rows are sorted by type.
                    var found = new List<NetService> { Service("_ipp._tcp.", "A"), Service("_http._tcp.", "B"), Service("_ipp._tcp.", "A"), Service("_http._tcp.", "B") };
                    typeof(BrowserForm).GetField("readyForInsertion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, found);
                    typeof(BrowserForm).GetMethod("UpdateUI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                    return RunningForm.Rows(form, "servicesList");
                }));
            }
        }

        private static NetService Service(string type, string name)
        {
            // The domain only has to be non-null here; the list shows the type and the name.
            return new NetService("local.", type, name);
        }
    }
}
