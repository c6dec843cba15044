// The start: `Example <job> [args]` opens the job's form or control, or prints what the call
// returned. Jobs that act on the stand-in management server load it from an inventory file.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VpxClientCommon;
using VpxClientCommon.Localization;
using VpxClientCommon.Util;
using ImageAnimator = VpxClientCommon.ImageAnimator;

namespace Example
{
   internal static class Program
   {
      private const string Usage = "Example <job> [args] [--inventory FILE]\n" +
         "  alarms RED YELLOW   the alarm counter with those counts\n" +
         "  animate             the busy throbber\n" +
         "  datastores ENTITY   the live datastore list of an inventory object (host, cluster, VM, ...)\n" +
         "  properties ENTITY   the property panel of an inventory object\n" +
         "  error               the error form for a fault the stand-in server raised\n" +
         "  ports [PORTGROUP] [EXPECTED]  the distributed switch's ports (of that port group), fetched in batches\n" +
         "  assist VM NAME      the assistance page for the failure of renaming VM to NAME\n" +
         "  navigate ENTITY [VIEW]  what a web page's navigation to the inventory object asks of the client\n" +
         "  libraries           how many linked management servers the server's service directory lists\n" +
         "  remove-vm NAME... [--delete]  removes the machines from the inventory (deleting their files) after asking, then prints the machines left\n" +
         "  wizard              schedules powering on a virtual machine through the scheduled-task wizard, then prints the task's spec\n" +
         "  inventory [STYLE]   the inventory tree (Hosts, VmTemplateFolders, Datastores, Networks), live; prints it once shown and each selection\n" +
         "  browse iso|floppy|file|disk|folder [HOST] [START]  picks a datastore file (or folder) of the host's datastores, from START if given; prints the path\n" +
         "  explore DATASTORE   the datastore's explorer: folders, files, search, file operations, transfers; prints what it hands the client program\n" +
         "  --inventory FILE    the stand-in server's inventory (default: inventory.xml by the program)\n";

      /// <summary>A name the inventory lacks.</summary>
      private class UnknownName : Exception
      {
         public UnknownName(string name) : base("no inventory object named \"" + name + "\"") { }
      }

      /// <summary>
      /// Runs the job; the example's own mistakes (an argument missing or not a number, a name the
      /// inventory lacks) print a line, or the usage, and exit 2.
      /// </summary>
      [STAThread]
      private static int Main(string[] args)
      {
         try {
            return Run(args);
         } catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is UnknownName) {
            Console.Error.Write(e is UnknownName ? e.Message + "\n" : Usage);
            return 2;
         }
      }

      private static int Run(string[] args)
      {
         if (args.Length == 0) {
            Console.Error.Write(Usage);
            return 2;
         }
         Application.EnableVisualStyles();
         switch (args[0]) {
            case "alarms": {
               AlarmCounter counter = new AlarmCounter { Dock = DockStyle.Fill };
               counter.UpdateValues(int.Parse(args[1]), int.Parse(args[2]));
               Show("Alarms", counter);
               return 0;
            }
            case "animate": {
               ImageAnimator animator = new ImageAnimator {
                  Image = Resource.GetImage("misc/wait2"), NumFrames = 7, FrameWidth = 16, Size = new Size(16, 16)
               };
               animator.Start();
               Show("Animate", animator);
               return 0;
            }
            case "error": {
               // Renames a machine to a sibling's name: the server's task ends in a DuplicateName fault.
               VmomiSupport.VcService service = Connect(ref args);
               VmomiSupport.Inventory.Topology topology = service.Inventory.Topology;
               Vmomi.VirtualMachine[] vms = Entities(service).OfType<Vmomi.VirtualMachine>().ToArray();
               Vmomi.VirtualMachine vm = vms.First(v => vms.Any(o => o != v && topology.ParentOf(o) == topology.ParentOf(v)));
               string taken = topology.NameOf(vms.First(o => o != vm && topology.ParentOf(o) == topology.ParentOf(vm)));
               Vmomi.Task task = vm.Rename(taken);
               Vmomi.TaskInfo info;
               while ((info = (Vmomi.TaskInfo)task.GetPropertyValue("info")).State_ != Vmomi.TaskInfo.State.error &&
                      info.State_ != Vmomi.TaskInfo.State.success) {
                  Application.DoEvents();
                  Thread.Sleep(10);
               }
               Dialogs.ShowTaskError(info);
               return 0;
            }
            case "datastores": {
               // The entity's datastores as a live list with its filter bar; prints the rows each
               // time the server's updates change them.
               VmomiSupport.VcService service = Connect(ref args);
               Vmomi.ManagedEntity entity = EntityNamed(service, args[1]);
               DatastoreView view = new DatastoreView { Dock = DockStyle.Fill };
               view.List.RawUpdatesListeners = delegate {
                  foreach (ListViewItem row in view.List.Items) {
                     Console.WriteLine(string.Join(" | ", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(c => c.Text)));
                  }
                  Console.Out.Flush();
               };
               Show("Datastores of " + args[1], view, new Size(900, 300), () => {
                  view.Init(view.FindForm(), view.Parent, 0);
                  view.VimContext = ContextOf(service, entity);
               });
               return 0;
            }
            case "properties": {
               // The entity's property panel: its name and alarm counter over a datastores tab
               // and an empty getting-started tab; prints the header as the name comes.
               VmomiSupport.VcService service = Connect(ref args);
               Vmomi.ManagedEntity entity = EntityNamed(service, args[1]);
               PropViewBase panel = new PropViewBase { Dock = DockStyle.Fill };
               panel.AddTabButton("Datastores", EvteTo.CustomControls.ViewID.VM, typeof(DatastoreView));
               panel.AddTabButton("Getting Started", EvteTo.CustomControls.ViewID.GettingStarted, typeof(ViewData));
               panel.ResetButtons();
               panel.NeedHeaderText += delegate {
                  Console.WriteLine(panel.HeaderText);
                  Console.Out.Flush();
               };
               Show("Properties of " + args[1], panel, new Size(900, 340), () => panel.VimContext = ContextOf(service, entity));
               return 0;
            }
            case "ports": {
               // The first switch's ports (of the port group named, if any), by the retriever that
               // fetches their keys first and then the ports in batches; EXPECTED skips the keys.
               VmomiSupport.VcService service = Connect(ref args);
               Vmomi.DistributedVirtualSwitch dvs = Entities(service).OfType<Vmomi.DistributedVirtualSwitch>().First();
               Vmomi.Dvs.PortCriteria criteria = new Vmomi.Dvs.PortCriteria();
               if (args.Length > 1) {
                  criteria.PortgroupKey = new VirtualInfrastructure.StringArray(new[] {
                     (string)EntityNamed(service, args[1]).GetPropertyValue("key") });
               }
               VirtualInfrastructure.MethodInvocation done = null;
               VirtualInfrastructure.MethodInvocationReturnHandler handler = mi => done = mi;
               if (args.Length > 2) {
                  DVSPortsRetriever.FetchPorts(dvs, criteria, int.Parse(args[2]), handler);
               } else {
                  DVSPortsRetriever.FetchPorts(dvs, criteria, handler);
               }
               while (done == null) {
                  Application.DoEvents();
                  Thread.Sleep(10);
               }
               if (done.Error != null) {
                  Console.WriteLine(done.Error.Message);
                  return 1;
               }
               foreach (Vmomi.Dvs.DistributedVirtualPort port in (Vmomi.Dvs.DistributedVirtualPortArray)done.ReturnValue) {
                  Console.WriteLine("{0} {1}{2}{3}", port.Key, port.PortgroupKey, port.UplinkPort ? " uplink" : "",
                     port.ConnectedEntity == null ? "" : " " + service.Inventory.Topology.NameOf(port.ConnectedEntity));
               }
               return 0;
            }
            case "assist": {
               // The failed rename's task, event and fault on the assistance page, in its window;
               // prints the page's file.
               VmomiSupport.VcService service = Connect(ref args);
               Vmomi.Task task = ((Vmomi.VirtualMachine)EntityNamed(service, args[1])).Rename(args[2]);
               Vmomi.TaskInfo info;
               while ((info = (Vmomi.TaskInfo)task.GetPropertyValue("info")).State_ != Vmomi.TaskInfo.State.error &&
                      info.State_ != Vmomi.TaskInfo.State.success) {
                  Application.DoEvents();
                  Thread.Sleep(10);
               }
               if (info.Error == null) {
                  Console.WriteLine("Renamed: nothing failed.");
                  return 1;
               }
               VpxClientCommon.RAS.AskEvteToPage page = new VpxClientCommon.RAS.AskEvteToPage(service, service.Log);
               page.AddTaskData(info);
               page.AddErrorDetail(ErrorStack.ToErrorStack(service, info));
               page.AddFaultData((VirtualInfrastructure.FaultObject)info.Error);
               page.Show();
               Form browser = Application.OpenForms.OfType<VpxClientCommon.Forms.EvteToBrowser>().Last();
               Console.WriteLine(browser.Controls.OfType<StatusStrip>().First().Items[0].Text);
               Console.Out.Flush();
               Application.Run(browser);
               return 0;
            }
            case "navigate": {
               // A web page's scripting object asks for the object (in the view named); the client
               // program, or for a view it does not know the plug-in's inventory, gets the request.
               VmomiSupport.VcService service = Connect(ref args);
               Vmomi.ManagedEntity entity = EntityNamed(service, args[1]);
               WebScriptingObject web = new WebScriptingObject { Service = service, VIApp = new EvteTo.VIClient.Plugins2.VIApp() };
               ApplicationContext loop = new ApplicationContext();
               VpxClient.Common.Globals.TheApp.NavigationRequested += request => {
                  Console.WriteLine("client: {0}, view {1}", service.Inventory.Topology.NameOf((Vmomi.ManagedEntity)request.Target),
                     request.ViewId == null ? "default" : request.ViewId.ToString());
                  loop.ExitThread();
               };
               web.VIApp.Inventory.NavigationRequested += (reference, view) => {
                  Console.WriteLine("plug-in: {0}, view {1}", reference.Id, view);
                  loop.ExitThread();
               };
               web.Navigate(entity.Guid, args.Length > 2 ? args[2] : null);
               Application.Run(loop);
               return 0;
            }
            case "libraries":
               Console.WriteLine(ILHelper.GetLibraryCount(Connect(ref args)));
               return 0;
            case "remove-vm": {
               // The remove command on the machines named: it refuses a powered-on one or one whose
               // privilege is withheld, else asks, then the server's unregister (or destroy) tasks run.
               VmomiSupport.VcService service = Connect(ref args);
               bool delete = args.Contains("--delete");
               Vmomi.VirtualMachine[] vms = args.Skip(1).Where(a => a != "--delete")
                  .Select(name => (Vmomi.VirtualMachine)EntityNamed(service, name)).ToArray();
               UiCommands.VirtualMachine.RemoveMulti(new System.Collections.ArrayList(vms), delete, null);
               DateTime end = DateTime.Now.AddSeconds(2);
               while (DateTime.Now < end && vms.Any(vm => service.Inventory.Contains(vm))) {
                  Application.DoEvents();
                  Thread.Sleep(10);
               }
               foreach (Vmomi.VirtualMachine vm in Entities(service).OfType<Vmomi.VirtualMachine>().Distinct()) {
                  Console.WriteLine(service.Inventory.Topology.NameOf(vm));
               }
               return 0;
            }
            case "wizard": {
               // The example's own wizard (PowerOnWizard.cs) with scheduling on: its page, then the
               // library's schedule and notification pages; prints the spec a caller would send.
               VmomiSupport.VcService service = Connect(ref args);
               PowerOnWizard wizard = new PowerOnWizard(name => Entities(service).OfType<Vmomi.VirtualMachine>()
                  .FirstOrDefault(vm => service.Inventory.Topology.NameOf(vm) == name)) { IsScheduling = true };
               if (!wizard.Run(null)) {
                  Console.WriteLine("Cancelled.");
                  return 1;
               }
               wizard.Print(Console.Out);
               return 0;
            }
            case "inventory": {
               // The inventory tree in the style named, following the server live; prints its three
               // top levels once shown, then each node the user selects.
               VmomiSupport.VcService service = Connect(ref args);
               TreeStyles style = TreeStyles.Hosts;
               if (args.Length > 1 && !Enum.TryParse(args[1], true, out style)) {
                  Console.Error.Write(Usage);
                  return 2;
               }
               // Serializable: the tree keeps its expanded nodes and selection in the user's
               // settings, per server uuid (stable for one inventory file), for the next run.
               NavView view = new NavView { Dock = DockStyle.Fill, Name = "ExampleInventory", Serializable = true, TreeStyle = style };
               string selected = null;
               view.SelectionChanged += v => {
                  // A rebuild of the tree (the extension icons arriving) selects the same node again.
                  if (v.SelectedNode.Text != selected) {
                     Console.WriteLine("selected: " + (selected = v.SelectedNode.Text));
                  }
               };
               view.VimContext = new EvteTo.Vim.Ui.Framework.VimContextImpl { Service = service };
               Show("Inventory", view, new Size(320, 640), delegate {
                  TreeNode root = view.NavTree.Nodes[0];
                  root.Expand();
                  foreach (TreeNode node in root.Nodes) {
                     node.Expand();
                  }
                  PrintTree(view.NavTree.Nodes, "");
                  Console.Out.Flush();
               });
               return 0;
            }
            case "browse": {
               // The datastore picker over the datastores the host mounts (the first host by default).
               VmomiSupport.VcService service = Connect(ref args);
               Vmomi.HostSystem host = args.Length < 3 ? Entities(service).OfType<Vmomi.HostSystem>().First()
                  : (Vmomi.HostSystem)EntityNamed(service, args[2]);
               Vmomi.Vm.DatastoreInfoArray infos = new Vmomi.Vm.DatastoreInfoArray();
               foreach (Vmomi.Datastore ds in (Vmomi.DatastoreArray)host.GetPropertyValue("datastore")) {
                  Vmomi.Datastore.Summary summary = ds.GetSummary();
                  bool readOnly = ds.GetHost().Any(m => m.Key == host && m.MountInfo.AccessMode_ == "readOnly");
                  infos.Append(new Vmomi.Vm.DatastoreInfo { Datastore = summary, Mode = readOnly ? "readOnly" : "readWrite" });
               }
               var ui = new VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserUserInterface(service, infos, host.GetDatastoreBrowser());
               string start = args.Length > 3 ? args[3] : string.Empty;
               string path;
               bool picked;
               switch (args[1]) {
                  case "iso": picked = ui.BrowseForIsoImage(start, out path); break;
                  case "floppy": picked = ui.BrowseForFloppyImage(start, out path); break;
                  case "folder": picked = ui.BrowseForFolders(start, out path); break;
                  case "disk": {
                     Vmomi.Host.DatastoreBrowser.VmDiskInfo disk;
                     Vmomi.Vm.DatastoreInfo store;
                     picked = ui.BrowseForVmDisk(start, out path, new VirtualInfrastructure.TypeArray(), out disk, out store);
                     if (picked && disk != null) {
                        Console.WriteLine("capacity " + disk.CapacityKb + " KB, thin " + disk.Thin + ", datastore " + store.Datastore.Name);
                     }
                     break;
                  }
                  default: picked = ui.BrowseForFiles(start, out path); break;
               }
               Console.WriteLine(picked ? path : "(none)");
               return picked ? 0 : 1;
            }
            case "explore": {
               // The explorer of the datastore named; the client program's commands are printed.
               VmomiSupport.VcService service = Connect(ref args);
               Vmomi.Datastore datastore = (Vmomi.Datastore)EntityNamed(service, args[1]);
               VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserUserInterface.Explore(service, datastore,
                  (ds, dc, path) => Console.WriteLine("register " + path),
                  (mode, ds, dc, path) => Console.WriteLine(mode + " to library " + path),
                  (ds, dc, folder) => Console.WriteLine("from library into " + folder),
                  VpxClientCommon.DatastoreBrowserClient.DatastoreBrowserClipboard.Instance);
               Application.Run(Application.OpenForms.OfType<VpxClientCommon.DatastoreBrowserClient.DatastoreExplorerForm>().Single());
               return 0;
            }
            default:
               Console.Error.Write(Usage);
               return 2;
         }
      }

      /// <summary>
      /// Starts the stand-in management server and returns the client's connection to it; its
      /// inventory comes from the file after "--inventory" (taken out of args), else from the
      /// inventory.xml by the program.
      /// </summary>
      private static VmomiSupport.VcService Connect(ref string[] args)
      {
         string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "inventory.xml");
         int at = Array.IndexOf(args, "--inventory");
         if (at >= 0 && at + 1 < args.Length) {
            path = args[at + 1];
            args = args.Take(at).Concat(args.Skip(at + 2)).ToArray();
         }
         return StandInServer.Server.Load(path).Service;
      }

      /// <summary>Every entity of the server's inventory, parents before children.</summary>
      private static IEnumerable<Vmomi.ManagedEntity> Entities(VmomiSupport.VcService service)
      {
         VmomiSupport.Inventory.Topology topology = service.Inventory.Topology;
         Stack<Vmomi.ManagedEntity> left = new Stack<Vmomi.ManagedEntity>();
         left.Push(topology.Root);
         while (left.Count > 0) {
            Vmomi.ManagedEntity entity = left.Pop();
            yield return entity;
            foreach (Vmomi.ManagedEntity child in topology.ChildrenOf(entity).Reverse()) {
               left.Push(child);
            }
         }
      }

      /// <summary>The inventory entity with the name.</summary>
      private static Vmomi.ManagedEntity EntityNamed(VmomiSupport.VcService service, string name)
      {
         Vmomi.ManagedEntity entity = Entities(service).FirstOrDefault(e => service.Inventory.Topology.NameOf(e) == name);
         if (entity == null) {
            throw new UnknownName(name);
         }
         return entity;
      }

      /// <summary>A view's context: the connection and the entity it shows.</summary>
      private static EvteTo.Vim.Ui.Framework.VimContext ContextOf(VmomiSupport.Service service, Vmomi.ManagedEntity entity)
      {
         EvteTo.Vim.Ui.Framework.VimContextImpl context = new EvteTo.Vim.Ui.Framework.VimContextImpl { Service = service };
         ((EvteTo.Vim.Ui.Framework.DynamicPropertySetImpl)context.Data).AddProperty(entity);
         return context;
      }

      /// <summary>Prints the nodes, and the children of those expanded, one a line and indented.</summary>
      private static void PrintTree(TreeNodeCollection nodes, string indent)
      {
         foreach (TreeNode node in nodes) {
            Console.WriteLine(indent + node.Text);
            if (node.IsExpanded) {
               PrintTree(node.Nodes, indent + "  ");
            }
         }
      }

      /// <summary>Shows the control in a window of the size; shown runs once the window is on screen.</summary>
      private static void Show(string title, Control control, Size size, Action shown)
      {
         Form form = new Form { Text = title, ClientSize = size };
         form.Controls.Add(control);
         form.Shown += delegate { shown(); };
         Application.Run(form);
      }

      private static void Show(string title, Control control)
      {
         Form form = new Form { Text = title, ClientSize = new Size(240, 120) };
         form.Controls.Add(control);
         Application.Run(form);
      }
   }
}
