using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StandInServer;
using Vmomi;
using VpxClientCommon;
using VpxClientCommon.Forms;
using VpxClientCommon.Util;
using Xunit;
using Res = VpxClientCommon.VpxClientCommonStrings;

namespace Tests
{
   /// <summary>Watching tasks, batches of tasks and their error form, and removing inventory entities.</summary>
   public class TaskTests
   {
      /// <summary>What a window says: the error form's message, a message box's text, else its title.</summary>
      private static string TextOf(Form form)
      {
         // The error form shows its text in its mMessage label, not in its title.
         if (form is ErrorForm) {
            return Ui.Find<Label>(form, "mMessage").Text;
         }
         // A form type with a private instance field msgbox_text gives that field's value. Any
         // other form has no such field and falls back to its Text.
         FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
         return text != null ? (string)text.GetValue(form) : form.Text;
      }

      /// <summary>
      /// Runs show, hands each window it opens to read, then answers it with the button named or
      /// labelled answer (the error form is just closed); returns what the windows said.
      /// </summary>
      private static List<string> Answer(Action show, string answer = "Yes", Action<Form> read = null)
      {
         List<string> texts = new List<string>();
         Ui.Answer<Form>(show, form => {
            texts.Add(TextOf(form));
            if (read != null) {
               read(form);
            }
            // A control named "m" + answer is searched for anywhere under the form, so "Yes" finds
            // mYes. Only then are the form's direct child buttons tried by caption, with the
            // mnemonic '&' removed, so "&Yes" matches "Yes".
            Button button = form.Controls.Find("m" + answer, true).OfType<Button>().FirstOrDefault()
               ?? form.Controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == answer);
            // Neither the error form nor a window with no matching button is clicked here.
            // Ui.Answer closes any window that is still visible after this handler, and that is
            // what dismisses them.
            if (button != null && !(form is ErrorForm)) {
               button.PerformClick();
            }
         });
         return texts;
      }

      private static void PowerOff(VirtualMachine vm)
      {
         // The call's ReturnValue is the task the server started. WaitForCompletion makes Watch
         // return only after the task ended, so the state checked is the final one.
         Vmomi.Task task = (Vmomi.Task)vm.PowerOff(null).ReturnValue;
         Assert.Equal(TaskInfo.State.success, TaskMonitor.Watch(task, TaskMonitor.Options.WaitForCompletion).TaskInfo.State_);
      }

      /// <summary>Whether the server has the file, read as the client reads datastore files.</summary>
      private static bool HasFile(Server server, string datastorePath)
      {
         try {
            // The stream is only opened and disposed. Any exception, whether from a missing file
            // or another cause, reads as "absent".
            server.Service.OpenDatastoreFile(null, datastorePath, FileMode.Open).Dispose();
            return true;
         } catch (Exception) {
            return false;
         }
      }

      /// <summary>Whether the client's inventory and the server no longer hold the entity.</summary>
      private static bool Removed(Server server, ManagedEntity e)
      {
         return !server.Contains(e) && !server.Service.Inventory.Contains(e);
      }

      #region Watching a task

      [Fact]
      public void WatchReportsEachStateOfATaskThenItsCompletionOnce()
      {
         Server server = Sample.Load();
         VirtualMachine vm = server.Find<VirtualMachine>("web-02");
         List<TaskInfo.State> states = new List<TaskInfo.State>();
         List<TaskMonitor> completed = new List<TaskMonitor>();
         List<TaskMonitor> anyCompleted = new List<TaskMonitor>();
         TaskMonitor.TaskCompletionHandler any = m => anyCompleted.Add(m);
         TaskMonitor.OnAnyTaskCompletion += any;
         TaskMonitor monitor;
         try {
            // The progress handler records every state the monitor reports for the rename of
            // web-02.
            monitor = TaskMonitor.Watch(vm.Rename("web-02-new"), (TaskMonitor.TaskProgressHandler)(m => states.Add(m.TaskInfo.State_)));
            monitor.OnTaskCompletion += m => completed.Add(m);
            // First wait for the completion handler. A further 200 ms of pumping lets a second
            // completion or a late progress report show up in the lists before they are checked.
            Assert.True(Ui.PumpUntil(() => completed.Count > 0));
            Ui.PumpUntil(() => false, 200);
         } finally {
            TaskMonitor.OnAnyTaskCompletion -= any;
         }
         // The rename passes through queued and running to success, with each state reported
         // exactly once.
         Assert.Equal(new[] { TaskInfo.State.queued, TaskInfo.State.running, TaskInfo.State.success }, states.ToArray());
         Assert.Equal(new[] { monitor }, completed);
         Assert.Contains(monitor, anyCompleted);
         Assert.Equal("web-02-new", vm.GetPropertyValue("name"));
      }

      [Fact]
      public void WaitForCompletionReturnsOnceTheTaskEnded()
      {
         Server server = Sample.Load();
         VirtualMachine vm = server.Find<VirtualMachine>("web-02");
         // Watch returns with the task already ended, so the VM is gone without any pumping.
         TaskMonitor monitor = TaskMonitor.Watch(vm.Destroy(), TaskMonitor.Options.WaitForCompletion);
         Assert.Equal(TaskInfo.State.success, monitor.TaskInfo.State_);
         Assert.False(server.Contains(vm));
      }

      [Fact]
      public void AFailedTaskIsShownInTheErrorFormOnlyWithShowResult()
      {
         Server server = Sample.Load();
         VirtualMachine vm = server.Find<VirtualMachine>("web-01");
         TaskMonitor silent = null;
         // web-02 already exists, so the rename fails with DuplicateName. Without ShowResult no
         // window opens and Answer records nothing.
         Assert.Empty(Answer(() => silent = TaskMonitor.Watch(vm.Rename("web-02"), TaskMonitor.Options.WaitForCompletion)));
         Assert.IsType<Vmomi.Fault.DuplicateName>(silent.TaskInfo.Error);

         TaskMonitor shown = null;
         // web-01 is powered on in the sample, so Destroy fails. With ShowResult exactly one
         // window reports it, and the VM stays.
         List<string> texts = Answer(() => shown = TaskMonitor.Watch(vm.Destroy(),
            TaskMonitor.Options.ShowResult | TaskMonitor.Options.WaitForCompletion));
         Assert.Equal(TaskInfo.State.error, shown.TaskInfo.State_);
         Assert.Single(texts);
         Assert.Contains("powered on", texts[0]);
         Assert.True(server.Contains(vm));
      }

      #endregion

      #region A batch of tasks

      [Fact]
      public void ABatchShowsHowManyTasksFailedWithEachFailureInTheErrorForm()
      {
         // Four entries, three of which fail: renaming web-02 succeeds, the db-01 rename and
         // power-on fail on the server, and destroying build-01 is refused.
         Server server = Sample.Load();
         VirtualMachine web02 = server.Find<VirtualMachine>("web-02");
         VirtualMachine db01 = server.Find<VirtualMachine>("db-01");
         VirtualMachine build01 = server.Find<VirtualMachine>("build-01");
         TaskBatch batch = new TaskBatch();
         batch.AddTask(web02, web02.Rename("web-03"));
         batch.AddTask(db01, db01.Rename("db-01 (secondary)"));
         // AddAsyncTask opens an entry whose InvocationHandler receives the call's outcome,
         // whether that is a task or a fault.
         db01.PowerOn(batch.AddAsyncTask(db01).InvocationHandler);
         // The server refuses this call outright: no task, only the invocation's fault.
         build01.Destroy(batch.AddAsyncTask(build01).InvocationHandler);

         string[][] rows = null;
         string details = null;
         // Pumping until rows is set keeps show running until the failure window has opened and
         // been read. Ui.Answer then closes the window.
         List<string> texts = Answer(() => {
            batch.DoneAddingTasks();
            Ui.PumpUntil(() => rows != null);
         }, "OK", form => {
            ListView errors = Ui.Find<ListView>(form, "mErrors");
            // Each row becomes the texts of its sub-items: the failure number, the target's name
            // and the message.
            rows = errors.Items.Cast<ListViewItem>()
               .Select(i => i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray()).ToArray();
            details = Ui.Find<TextBox>(form, "mDetails").Text;
            // The list, the details and OK all lie inside the form, and the list grows with it.
            Button ok = Ui.Find<Button>(form, "mOk");
            int height = errors.Height;
            Assert.True(height > 0);
            // The bottom edge of OK, mapped into the form's client coordinates, must not pass the
            // client area.
            Assert.True(form.PointToClient(ok.PointToScreen(new Point(0, ok.Height))).Y <= form.ClientSize.Height);
            form.Height += 100;
            Assert.True(errors.Height > height);
         });

         Assert.Equal(new[] { "3 of 4 tasks failed." }, texts);
         // The refused invocation is listed first, as number 1. Both later failures name db-01.
         Assert.Equal(new[] { "1", "build-01" }, rows[0].Take(2));
         Assert.Contains("VirtualMachine.Inventory.Delete on 'build-01'", rows[0][2]);
         Assert.Equal(new[] { "db-01", "db-01" }, rows.Skip(1).Select(r => r[1]));
         Assert.Contains(rows, r => r[2].Contains("already exists"));
         Assert.Contains(rows, r => r[2].Contains("already poweredOn"));
         // The details box shows the error stack, beginning with the permission fault.
         Assert.Contains("Error Stack:" + Environment.NewLine + "No permission: ", details);
         Assert.Equal("web-03", web02.GetPropertyValue("name"));
      }

      [Fact]
      public void ABatchCompletesOnceAfterAddingIsDoneAndEveryTaskReported()
      {
         Server server = Sample.Load();
         VirtualMachine web02 = server.Find<VirtualMachine>("web-02");
         TaskBatch batch = new TaskBatch();
         List<TaskBatch> completed = new List<TaskBatch>();
         batch.Completed += b => completed.Add(b);

         Vmomi.Task rename = web02.Rename("web-03");
         batch.AddTask(web02, rename);
         Ui.PumpUntil(() => rename.GetInfo().State_ == TaskInfo.State.success);
         // The async entry is opened after the rename has already succeeded. Until it reports, the
         // batch cannot complete.
         BatchTaskInfo unregister = batch.AddAsyncTask(web02);
         Ui.PumpUntil(() => false, 200);
         Assert.Empty(completed);

         // Even after DoneAddingTasks, the pending unregister keeps Completed from being raised.
         batch.DoneAddingTasks();
         Ui.PumpUntil(() => false, 200);
         Assert.Empty(completed);
         // The VM now carries its new name, so it is found as web-03. Its outcome reaches the
         // batch through the last open entry.
         server.Find<VirtualMachine>("web-03").Unregister(unregister.InvocationHandler);
         Assert.True(Ui.PumpUntil(() => completed.Count > 0));
         Ui.PumpUntil(() => false, 200);

         Assert.Equal(new[] { batch }, completed);
         Assert.Equal(2, batch.TaskCount);
         Assert.Empty(batch.FailedTasks);
         Assert.False(server.Contains(web02));
         // A completed batch refuses new entries.
         Assert.Throws<InvalidOperationException>(() => batch.AddAsyncTask(web02));
      }

      [Fact]
      public void ABatchReportsTwoFailuresOnTheSameTarget()
      {
         Server server = Sample.Load();
         VirtualMachine vm = server.Find<VirtualMachine>("web-01");
         TaskBatch batch = new TaskBatch();
         List<TaskBatch> completed = new List<TaskBatch>();
         batch.Completed += b => completed.Add(b);
         // Both renames clash with the existing web-02, the second with a name differing only in
         // case. Both failures are kept although they share one target, numbered in the order
         // added.
         batch.AddTask(vm, vm.Rename("web-02"));
         batch.AddTask(vm, vm.Rename("WEB-02"));
         batch.DoneAddingTasks();

         Assert.True(Ui.PumpUntil(() => completed.Count > 0, 3000), "the batch never completed");
         Assert.Equal(new[] { 1, 2 }, batch.FailedTasks.Select(t => t.ErrorNumber));
      }

      #endregion

      #region Removing virtual machines, folders, datastores, networks and port groups

      [Fact]
      public void RemoveMultiDestroysTheConfirmedVmAndTemplateWithTheirFiles()
      {
         Server server = Sample.Load();
         VirtualMachine vm = server.Find<VirtualMachine>("web-01");
         VirtualMachine template = server.Find<VirtualMachine>("base-template");
         // web-01 is powered on in the sample and must be off before it can be destroyed.
         PowerOff(vm);
         Assert.True(HasFile(server, "[datastore1] web-01/web-01.vmx"));
         List<VirtualMachine> cleaned = new List<VirtualMachine>();

         // true asks for the files to be deleted. One confirmation covers both entities, and the
         // callback gets each one in list order.
         List<string> texts = Answer(() => UiCommands.VirtualMachine.RemoveMulti(new ArrayList { vm, template }, true, cleaned.Add));

         Assert.Equal(new[] { Res.UiCommands_DeleteVMAndTemplateFiles }, texts);
         Assert.Equal(new[] { vm, template }, cleaned);
         Assert.True(Ui.PumpUntil(() => Removed(server, vm) && Removed(server, template)));
         Assert.False(HasFile(server, "[datastore1] web-01/web-01.vmx"));
      }

      [Fact]
      public void RemoveWithoutDeleteUnregistersTheVmAndKeepsItsFiles()
      {
         Server server = Sample.Load();
         VirtualMachine vm = server.Find<VirtualMachine>("build-01");

         // false only unregisters the VM, so its .vmx on local-store survives.
         List<string> texts = Answer(() => UiCommands.VirtualMachine.Remove(vm, false, null));

         Assert.Equal(new[] { Res.UiCommands_RemoveVM }, texts);
         Assert.True(Ui.PumpUntil(() => Removed(server, vm)));
         Assert.True(HasFile(server, "[local-store] build-01/build-01.vmx"));
      }

      [Fact]
      public void RemoveRefusesAPoweredOnVmAndSkipsOnesWithAWithheldPrivilege()
      {
         Server server = Sample.Load();
         VirtualMachine on = server.Find<VirtualMachine>("web-01");
         VirtualMachine off = server.Find<VirtualMachine>("web-02");
         VirtualMachine withheld = server.Find<VirtualMachine>("build-01");

         // The powered-on web-01 makes the whole list refused with one message naming it. off is
         // not removed either.
         List<string> poweredOn = Answer(() => UiCommands.VirtualMachine.RemoveMulti(new ArrayList { off, on }, true, null));
         // build-01 lacks the delete privilege in the sample. Alone, that yields only a message
         // and no removal.
         Assert.Equal(new[] { Res.UICommand_DestroyManagedEntity_AllListPrivilegesMissing },
            Answer(() => UiCommands.VirtualMachine.Remove(withheld, true, null)));
         // Give any removal that had wrongly started time to show before all three are checked.
         Ui.PumpUntil(() => false, 200);
         Assert.True(new[] { on, off, withheld }.All(server.Contains));

         // With one VM lacking the privilege, the confirmation still comes up. Only web-02 is
         // removed, and build-01 is skipped.
         List<string> some = Answer(() => UiCommands.VirtualMachine.RemoveMulti(new ArrayList { withheld, off }, true, null));
         Assert.StartsWith(Res.UiCommands_DeleteVMFilesVCClientMulti, Assert.Single(some));
         Assert.True(Ui.PumpUntil(() => Removed(server, off)));
         Assert.True(server.Contains(withheld) && server.Contains(on));

         // The refusal names the machine that is on.
         Assert.Equal(new[] { string.Format(Res.UICommand_VmNotPoweredOff, "web-01") }, poweredOn);
      }

      [Fact]
      public void FolderRemoveDeletesTheFilesOfItsVmsWhenChosen()
      {
         Server server = Sample.Load();
         Folder web = server.Find<Folder>("Web");
         VirtualMachine vm = server.Find<VirtualMachine>("web-01");
         PowerOff(vm);

         // Ticking mRemoveFiles in the confirmation makes the folder's VMs be destroyed with their
         // files. Remove returns true once confirmed.
         List<string> texts = Answer(() => Assert.True(UiCommands.Folder.Remove(web)),
            "Yes", form => Ui.Find<CheckBox>(form, "mRemoveFiles").Checked = true);

         Assert.Equal(new[] { Res.UICommand_Folder_RemoveCaption }, texts);
         Assert.True(Ui.PumpUntil(() => Removed(server, web) && Removed(server, vm)));
         Assert.False(HasFile(server, "[datastore1] web-01/web-01.vmx"));
      }

      [Fact]
      public void FolderRemoveIsRefusedWithoutThePrivilegeAndWhileAVmInItRuns()
      {
         Server server = Sample.Load();
         Folder templates = server.Find<Folder>("Templates");
         Folder web = server.Find<Folder>("Web");
         // The privilege is withheld on Templates only, so Remove refuses it up front and returns
         // false.
         server.WithholdPrivilege("Folder.Delete", templates);

         bool removed = true;
         Assert.Equal(new[] { Res.Util_DestroyManagedEntity_AllListPrivilegesMissing },
            Answer(() => removed = UiCommands.Folder.Remove(templates)));
         Assert.False(removed);

         List<string> texts = Answer(() => {
            UiCommands.Folder.Remove(web);
            // The failure is reported asynchronously. Pumping inside show lets its window be
            // answered and recorded, as the second text after the confirmation.
            Ui.PumpUntil(() => false, 1000);
         }, "Yes", form => {
            if (form is FormRemoveVmFolder) {
               Ui.Find<CheckBox>(form, "mRemoveFiles").Checked = true;
            }
         });
         Assert.Equal(2, texts.Count);
         // web-01 in Web is still on, so the removal fails and both folders stay.
         Assert.Contains("powered on", texts[1]);
         Assert.True(server.Contains(web) && server.Contains(templates));
      }

      [Fact]
      public void DatastoresAndNetworksInUseAreNotRemoved()
      {
         Server server = Sample.Load();
         Datastore datastore = server.Find<Datastore>("datastore1");
         Network network = server.Find<Network>("VM Network");

         bool removed = true;
         Assert.Equal(new[] { Res.Common_Util_DatastoresCannotDelSingle },
            Answer(() => removed = Helper.DestroyDatastore(datastore)));
         Assert.False(removed);
         Assert.Equal(new[] { Res.Common_Util_NetworksCannotDel },
            Answer(() => removed = Helper.DestroyNetwork(server.Service, network), "No"));
         Assert.False(removed);
         Assert.True(server.Contains(datastore) && server.Contains(network));
      }

      [Fact]
      public void DestroyDvPortGroupRemovesAnUnusedPortGroupAndWarnsOfOneInUse()
      {
         Server server = Sample.Load();
         Vmomi.Dvs.DistributedVirtualPortgroup unused = server.Find<Vmomi.Dvs.DistributedVirtualPortgroup>("dv-test");
         Vmomi.Dvs.DistributedVirtualPortgroup used = server.Find<Vmomi.Dvs.DistributedVirtualPortgroup>("dv-prod");

         Assert.Equal(new[] { Res.VpxClientCommon_Util_DVPortGroupInUseWarning },
            Answer(() => Assert.False(Helper.DestroyDvPortGroup(used)), "No"));
         // The unused group gets a single confirmation, answered "Yes". Its removal finishes
         // asynchronously.
         Assert.Single(Answer(() => Assert.True(Helper.DestroyDvPortGroup(unused))));
         Assert.True(Ui.PumpUntil(() => Removed(server, unused)));
         Assert.True(server.Contains(used));
      }

      #endregion
   }
}
