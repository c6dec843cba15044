/*
 * Tests the assistance, navigation and server-link helpers against the sample server. They fetch
 * distributed switch ports through the retriever, build and save the assistance page for a failed
 * task, open that page from the error form, route web-scripting navigation to the client or a
 * plug-in, and count linked management servers. Asynchronous results are awaited by pumping the
 * message loop with Ui.PumpUntil. Browser windows are found through Application.OpenForms, so
 * tests that open pages close the windows they opened. Globals.TheApp is process-wide, so the
 * navigation test removes its handler in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EvteTo.CustomControls;
using StandInServer;
using VirtualInfrastructure;
using VpxClient.Common;
using VpxClientCommon;
using VpxClientCommon.Forms;
using VpxClientCommon.RAS;
using VpxClientCommon.Util;
using Vmomi.Dvs;
using Xunit;

namespace Tests
{
   public class AssistTests
   {
      /// <summary>
      /// Takes the first distributed switch among the server's objects; First throws if the sample
      /// holds none.
      /// </summary>
      private static Vmomi.DistributedVirtualSwitch Switch(Server server)
      {
         return server.Objects.OfType<Vmomi.DistributedVirtualSwitch>().First();
      }

      /// <summary>Gives the switch count ports, keyed "p0" to "p{count-1}".</summary>
      private static void SetPorts(Server server, Vmomi.DistributedVirtualSwitch dvs, int count)
      {
         // Replaces the switch's whole port list, so for count 4500 the keys run "p0" to "p4499"
         // with no repeats, which lets callers check completeness by counting distinct keys.
         DistributedVirtualPortArray ports = new DistributedVirtualPortArray(count);
         for (int i = 0; i < count; i++) {
            ports.Append(new DistributedVirtualPort { Key = "p" + i });
         }
         server.Set(dvs, "port", ports);
      }

      /// <summary>Fetches through the retriever (expected count null: the overload without it) and waits for the handler.</summary>
      private static MethodInvocation Fetch(Vmomi.DistributedVirtualSwitch dvs, PortCriteria criteria, int? expected)
      {
         // The handler stores the invocation it is given. The one returned here is that
         // invocation, not the value FetchPorts returns.
         MethodInvocation result = null;
         MethodInvocationReturnHandler handler = mi => result = mi;
         if (expected == null) {
            DVSPortsRetriever.FetchPorts(dvs, criteria, handler);
         } else {
            DVSPortsRetriever.FetchPorts(dvs, criteria, expected.Value, handler);
         }
         // Pumps messages until the handler has run; if that times out the assert fails instead of
         // returning null.
         Assert.True(Ui.PumpUntil(() => result != null));
         return result;
      }

      private static string[] Keys(MethodInvocation mi)
      {
         // Only valid on a successful fetch: a refused one has a null ReturnValue and Select would
         // throw.
         return ((DistributedVirtualPortArray)mi.ReturnValue).Select(p => p.Key).ToArray();
      }

      [Fact]
      public void FetchPortsAnswersThePortsThatMatchWithOrWithoutTheExpectedCount()
      {
         Server server = Sample.Load();
         var dvs = Switch(server);
         // The criteria name portgroups by their server key, not their name; the sample's dv-prod
         // owns ports "10", "11" and "12".
         string prod = (string)server.Find<DistributedVirtualPortgroup>("dv-prod").GetPropertyValue("key");
         PortCriteria criteria = new PortCriteria { PortgroupKey = new StringArray(new[] { prod }) };

         // A null expected count takes the overload without it, and 3 passes the exact count; both
         // must yield the same keys in the same order.
         Assert.Equal(new[] { "10", "11", "12" }, Keys(Fetch(dvs, criteria, null)));
         Assert.Equal(new[] { "10", "11", "12" }, Keys(Fetch(dvs, criteria, 3)));
      }

      [Fact]
      public void FetchPortsFetchesManyPortsInBatchesOfKeysAndReportsARefusal()
      {
         Server server = Sample.Load();
         var dvs = Switch(server);
         // Gives the switch 4500 ports so that fetching them all goes in batches.
         SetPorts(server, dvs, 4500);

         PortCriteria all = new PortCriteria();
         string[] keys = Keys(Fetch(dvs, all, null));
         // Distinct count and length both being 4500 mean no port was dropped and none came back
         // twice across batches.
         Assert.Equal(4500, keys.Distinct().Count());
         Assert.Equal(4500, keys.Length);
         // Each batch went with a copy of the criteria naming its keys.
         Assert.Null(all.PortKey);

         // Told to expect few, the retriever asks for all at once, which the server refuses.
         MethodInvocation refused = Fetch(dvs, new PortCriteria(), 100);
         // The server's refusal arrives through the handler as the invocation's Error, not as a
         // thrown exception.
         Assert.IsType<Vmomi.Fault.InvalidArgument>(refused.Error);
         Assert.Null(refused.ReturnValue);
      }

      [Fact]
      public void CancelStopsFetchingPorts()
      {
         Server server = Sample.Load();
         var dvs = Switch(server);
         SetPorts(server, dvs, 4500);
         bool called = false;
         // FetchPorts returns the invocation so the caller can cancel it; the handler only records
         // that it ran.
         MethodInvocation mi = DVSPortsRetriever.FetchPorts(dvs, new PortCriteria(), 0, delegate { called = true; });
         ((VirtualInfrastructure.Invocation)mi).Cancel();
         // The wait's result is ignored because the flag is meant to stay false; the 500 ms give a
         // late callback time to arrive before the assert.
         Ui.PumpUntil(() => called, 500);
         Assert.False(called);
      }

      /// <summary>A failed rename of the VM to the name; its task's info once it has failed.</summary>
      private static Vmomi.TaskInfo FailedRename(Server server, string vm, string name)
      {
         // The rename must collide with an existing name: the loop waits only for the error state,
         // so a rename that succeeds times out and fails the assert.
         Vmomi.Task task = server.Find<Vmomi.VirtualMachine>(vm).Rename(name);
         Vmomi.TaskInfo info = null;
         // The assignment inside the condition keeps the info from the last poll, which is the
         // failed one returned.
         Assert.True(Ui.PumpUntil(() => (info = (Vmomi.TaskInfo)task.GetPropertyValue("info")).State_ == Vmomi.TaskInfo.State.error));
         return info;
      }

      /// <summary>The browser windows that are open, oldest first.</summary>
      private static EvteToBrowser[] Browsers()
      {
         return Application.OpenForms.OfType<EvteToBrowser>().ToArray();
      }

      /// <summary>The page file a browser window shows (its address bar).</summary>
      private static string PageOf(EvteToBrowser browser)
      {
         // The "mAddress" item holds the local path of the page file, which tests then read with
         // File.ReadAllText.
         return Ui.Find<StatusStrip>(browser, "mStatusStrip").Items["mAddress"].Text;
      }

      private static IEnumerable<Control> All(Control c)
      {
         // Depth-first walk that yields the control itself before its descendants, used to reach
         // controls nested in the Save As dialog.
         return new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));
      }

      /// <summary>Clicks the browser's Save As and saves under path (no extension) as the type-th file type.</summary>
      private static void SaveAs(EvteToBrowser browser, string path, int type)
      {
         ToolStripItem save = Ui.Find<ToolStrip>(browser, "mToolStrip").Items["mSaveAs"];
         // The click opens the Save As dialog and the callback fills it in; Ui.Answer is expected
         // to report 1.
         Assert.Equal(1, Ui.Answer<Form>(() => save.PerformClick(), dialog => {
            ComboBox[] boxes = All(dialog).OfType<ComboBox>().ToArray();
            // The file-type box is the one with two entries: index 0 gives report.html and index 1
            // gives report.xml, as the test checks later.
            boxes.First(b => b.Items.Count == 2).SelectedIndex = type;
            // The file-name box is found by its default text; the path is typed without an
            // extension because the saved files get .html or .xml.
            boxes.First(b => b.Text.StartsWith("SubmitToEvteTo")).Text = path;
            All(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
         }));
      }

      [Fact]
      public void AssistancePageShowsAFailedTaskWithItsEventAndFaultAndSavesAsHtmlOrXml()
      {
         Server server = Sample.Load();
         // A name with braces must pass through the page and its log line as it is.
         Vmomi.Task first = server.Find<Vmomi.VirtualMachine>("web-01").Rename("web-{1}");
         // The first rename of web-01 to "web-{1}" must succeed, so that renaming web-02 to the
         // same name then fails with DuplicateName.
         Assert.True(Ui.PumpUntil(() => ((Vmomi.TaskInfo)first.GetPropertyValue("info")).State_ == Vmomi.TaskInfo.State.success));
         Vmomi.TaskInfo info = FailedRename(server, "web-02", "web-{1}");
         FaultObject fault = (FaultObject)info.Error;

         // The page is filled with the task, its error stack and its fault; Show opens it in a new
         // browser window.
         AskEvteToPage page = new AskEvteToPage(server.Service, server.Service.Log);
         page.AddTaskData(info);
         page.AddErrorDetail(ErrorStack.ToErrorStack(server.Service, info));
         page.AddFaultData(fault);
         page.Show();

         EvteToBrowser browser = Browsers().Last();
         string shown = File.ReadAllText(PageOf(browser));
         // The task's event (its chain's first), the task and the fault, and the data the form posts.
         Assert.Contains("%3cName%3einfo.name%3c%2fName%3e%0a++++++%3cValue%3eRename", shown);
         // &#39; is the HTML-escaped apostrophe around the name the task tried to use.
         Assert.Contains("The name &#39;web-{1}&#39; already exists.", shown);
         Assert.Contains("<td>DuplicateName</td>", shown);
         Assert.Contains("<td>" + server.About.Build + "</td>", shown);
         Assert.Contains("action=\"\"", shown);
         Assert.Contains("%3cName%3eerror.method%3c%2fName%3e", shown);

         // Each run gets its own temporary folder, so earlier saved reports cannot satisfy the
         // file checks.
         string dir = Path.Combine(Path.GetTempPath(), "assist-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         SaveAs(browser, Path.Combine(dir, "report"), 0);
         // Saving as HTML rewrites image references to a report_files folder beside the page and
         // copies the images there.
         Assert.Contains("report_files/header_logo_153x47.png", File.ReadAllText(Path.Combine(dir, "report.html")));
         Assert.True(File.Exists(Path.Combine(dir, "report_files", "header_logo_153x47.png")));
         Assert.True(File.Exists(Path.Combine(dir, "report_files", "error-stack-icon.png")));

         SaveAs(browser, Path.Combine(dir, "report"), 1);
         string xml = File.ReadAllText(Path.Combine(dir, "report.xml"));
         Assert.Contains("<Source>fault</Source>", xml);
         Assert.Contains("<Value>DuplicateName</Value>", xml);
         // The saved XML breaks its lines with CRLF.
         Assert.Contains("\r\n", xml);

         // The path is read before Close because the window goes away; closing deletes the
         // temporary page file.
         string file = PageOf(browser);
         browser.Close();
         Assert.False(File.Exists(file));
      }

      /// <summary>Clicks the error form's assistance link; the page of the browser window it opened, if any.</summary>
      private static string ClickAssistance(Form errorForm)
      {
         // OnLinkClicked is protected, so it is invoked through reflection to raise LinkClicked as
         // a user's click would.
         LinkLabel link = Ui.Find<LinkLabel>(errorForm, "mSend");
         int before = Browsers().Length;
         if (link.Visible) {
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
               .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
         }
         // A new window is detected by the count of browsers growing; a hidden link opens none and
         // gives "".
         return Browsers().Length > before ? File.ReadAllText(PageOf(Browsers().Last())) : "";
      }

      [Fact]
      public void ErrorFormLinkOpensTheAssistancePageOfTheErrorItShows()
      {
         Server server = Sample.Load();
         // Snapshot of the windows already open, so the finally block closes only the ones this
         // test opened.
         EvteToBrowser[] open = Browsers();
         string single = null, firstRow = null, secondRow = null;
         try {
            // web-02 cannot take the name web-01, so this rename fails and ShowTaskError opens the
            // error form.
            Vmomi.TaskInfo one = FailedRename(server, "web-02", "web-01");
            Ui.Answer<ErrorForm>(() => Dialogs.ShowTaskError(one), form => single = ClickAssistance(form));

            // A batch of two failures: the page follows the selected row.
            TaskBatch batch = new TaskBatch();
            // Swapping the two names fails both ways, since each target name is still taken, so
            // the batch ends with two failures.
            foreach (string[] rename in new[] { new[] { "web-01", "web-02" }, new[] { "web-02", "web-01" } }) {
               Vmomi.VirtualMachine vm = server.Find<Vmomi.VirtualMachine>(rename[0]);
               batch.AddTask(vm, vm.Rename(rename[1]));
            }
            // After DoneAddingTasks the action keeps pumping for up to 10 seconds until the
            // handler, which runs during that pumping, has set secondRow.
            Ui.Answer<ErrorForm>(() => { batch.DoneAddingTasks(); Ui.PumpUntil(() => secondRow != null, 10000); }, form => {
               firstRow = ClickAssistance(form);
               // Selecting the second row switches which error the link reports.
               Ui.Find<ListViewEx>(form, "mErrors").Items[1].Selected = true;
               secondRow = ClickAssistance(form);
            });
         } finally {
            foreach (EvteToBrowser browser in Browsers().Except(open)) {
               browser.Close();
            }
         }
         Assert.Contains("The name &#39;web-01&#39; already exists.", single);
         // Row 0 is web-01 renamed to web-02, so it fails on the name web-02; row 1 is the
         // reverse.
         Assert.Contains("The name &#39;web-02&#39; already exists.", firstRow);
         Assert.Contains("The name &#39;web-01&#39; already exists.", secondRow);
      }

      [Fact]
      public void WebScriptingObjectNavigatesTheClientOrThePlugInInventory()
      {
         Server server = Sample.Load();
         Vmomi.VirtualMachine vm = server.Find<Vmomi.VirtualMachine>("web-01");
         WebScriptingObject web = new WebScriptingObject { Service = server.Service };
         List<NavigationRequest> asked = new List<NavigationRequest>();
         Action<NavigationRequest> record = asked.Add;
         Globals.TheApp.NavigationRequested += record;
         try {
            // A string that is not an object reference is refused at once and queues nothing.
            Assert.False(web.NavigateTo("not a reference"));
            Assert.True(web.NavigateTo(vm.Guid));
            Assert.True(web.Navigate(vm.Guid, "vm"));
            string unknown = "view-" + Guid.NewGuid().ToString("N");
            // A view name the client does not know is still accepted; it falls back to the
            // object's default view and logs a "[Web Error]" line.
            Assert.True(web.Navigate(vm.Guid, unknown));
            // The calls run once the client is idle.
            Assert.Empty(asked);
            // Raising Idle runs the three queued navigations in order: default view, VM view, then
            // the unknown view as the default.
            Application.RaiseIdle(EventArgs.Empty);
            Assert.Equal(new ViewID?[] { null, ViewID.VM, null }, asked.Select(r => r.ViewId).ToArray());
            Assert.All(asked, r => Assert.Same(vm, r.Target));
            Assert.Contains("[Web Error]:Did not find view (" + unknown + ")", File.ReadAllText(VirtualInfrastructure.Utils.Log.FileName));

            // With the plug-in application, a view the client does not know goes to the plug-in's inventory.
            web.VIApp = new EvteTo.VIClient.Plugins2.VIApp();
            // With VIApp set, "backup" goes to the plug-in's inventory while "vm" still goes to
            // the client.
            web.Navigate(vm.Guid, "backup");
            web.Navigate(vm.Guid, "vm");
            Application.RaiseIdle(EventArgs.Empty);
            // Single asserts that exactly one navigation reached the plug-in, keyed by the
            // object's id and type name, with the view name as its value.
            var plugIn = web.VIApp.Inventory.Navigations.Single();
            Assert.Equal(new[] { vm.Id, vm.WsdlTypeName, "backup" }, new[] { plugIn.Key.Id, plugIn.Key.WsdlTypeName, plugIn.Value });
            Assert.Equal(ViewID.VM, asked.Last().ViewId);
         } finally {
            // Removing the handler keeps the static application from recording requests into this
            // list in later tests.
            Globals.TheApp.NavigationRequested -= record;
         }
         // hostInfo is JSON-like text that names the object's full type.
         Assert.Contains("\"type\" : \"VpxClientCommon.Util.WebScriptingObject\"", web.hostInfo);
      }

      [Fact]
      public void GetLibraryCountCountsTheLinkedManagementServers()
      {
         Server server = Sample.Load();
         // Only service endpoints with the VPX protocol count: adding a VPX endpoint and an http
         // one raises the count from 1 to 2.
         Assert.Equal(1, ILHelper.GetLibraryCount(server.Service));
         server.AddServiceEndpoint(new Vmomi.ServiceDirectory.ServiceEndpoint { Key = "linked-2", Protocol = "VPX", Url = "https://localhost:8443/sdk" });
         server.AddServiceEndpoint(new Vmomi.ServiceDirectory.ServiceEndpoint { Key = "web", Protocol = "http", Url = "http://localhost/" });
         Assert.Equal(2, ILHelper.GetLibraryCount(server.Service));
      }
   }
}
