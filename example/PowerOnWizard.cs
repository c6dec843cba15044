// The example's own scheduled-task wizard (job `wizard`): one page asking for the name of the
// virtual machine to power on, run with scheduling on, so that the library wedges its schedule
// and notification pages in; what a caller of SchedulableTocWizard writes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VpxClientCommon.SchedulableWizardFramework;
using VpxClientCommon.Util;
using VpxClientCommon.WizardFramework;
using Vmomi.Scheduler;

namespace Example
{
   /// <summary>Schedules powering on a virtual machine of the server.</summary>
   internal class PowerOnWizard : SchedulableTocWizard
   {
      private readonly Func<string, Vmomi.VirtualMachine> mFind;
      private VmNamePage mVmPage;

      /// <param name="find">the server's virtual machine with the name, or null</param>
      public PowerOnWizard(Func<string, Vmomi.VirtualMachine> find)
      {
         mFind = find;
         Text = "Schedule a Power On";
      }

      public override void AddPages()
      {
         mPages.AddPage(mVmPage = new VmNamePage(this));
      }

      protected override void SetTaskAction()
      {
         mMethodAction.Name = new VirtualInfrastructure.MethodName(typeof(Vmomi.VirtualMachine), "PowerOnVM_Task");
      }

      /// <summary>Writes the spec: its texts, the scheduler's kind and fields, the action.</summary>
      public void Print(TextWriter o)
      {
         ScheduledTaskSpec spec = ScheduledTaskSpec;
         o.WriteLine("Name: " + spec.Name);
         o.WriteLine("Description: " + spec.Description);
         o.WriteLine("Enabled: " + spec.Enabled);
         o.WriteLine("Action: " + ((Vmomi.Action.MethodAction)spec.Action).Name + " on " + mVmPage.VmName);
         o.WriteLine("Scheduler: " + spec.Scheduler.GetType().Name + " " + string.Join(" ",
            spec.Scheduler.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
               .OrderBy(p => p.Name).Select(p => p.Name + "=" + p.GetValue(spec.Scheduler, null))));
         o.WriteLine("Notification: " + spec.Notification);
      }

      /// <summary>Asks for the machine; refuses a name the server does not know.</summary>
      private class VmNamePage : TocWzPage
      {
         private readonly TextBox mName = new TextBox { Name = "mName", Location = new System.Drawing.Point(8, 28), Width = 240 };

         public VmNamePage(PowerOnWizard wizard) : base(wizard)
         {
            mTitle = "Virtual Machine";
            mSubtitle = "The virtual machine the task powers on";
            mTocEntry = "Virtual Machine";
            mSummaryOption = "Virtual machine";
            Controls.Add(mName);
            Controls.Add(new Label { Text = "&Name of the virtual machine:", Location = new System.Drawing.Point(8, 8), AutoSize = true });
         }

         public string VmName
         {
            get { return mName.Text.Trim(); }
         }

         public override PageValidationResult ValidateData()
         {
            PowerOnWizard wizard = (PowerOnWizard)mWizard;
            Vmomi.VirtualMachine vm = wizard.mFind(VmName);
            if (vm == null) {
               Dialogs.ShowError("There is no virtual machine named \"" + VmName + "\".");
               return PageValidationResult.Invalid;
            }
            if (!wizard.ValidateTaskPermissions(vm)) {
               Dialogs.ShowError("You may not schedule tasks on \"" + VmName + "\".");
               return PageValidationResult.Invalid;
            }
            mSummaryValue = VmName;
            return PageValidationResult.OK;
         }
      }
   }
}
