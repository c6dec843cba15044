/*
 * Runs two wizards through their pages inside their own modal loop. One is a table-of-contents
 * wizard with a synchronously validated name page, a timer-validated page and a summary page; the
 * other is a schedulable wizard that adds scheduling and email pages and builds a
 * ScheduledTaskSpec. Drive starts the wizard with show, which blocks, while one timer runs the
 * test's steps and another records and closes message windows. A failing step closes every modal
 * window so show returns, and the exception is rethrown. The help service and TZ are process-wide,
 * so each is restored in a finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EvteTo.Vim.Ui.Framework;
using VirtualInfrastructure;
using Vmomi.Scheduler;
using VpxClientCommon;
using VpxClientCommon.SchedulableWizardFramework;
using VpxClientCommon.Util;
using VpxClientCommon.WizardFramework;
using Xunit;
using ImageAnimator = VpxClientCommon.ImageAnimator;

namespace Tests
{
   public class WizardTests
   {
      /// <summary>A page with one text box; it refuses an empty one with a message.</summary>
      private class NamePage : TocWzPage
      {
         public readonly TextBox Box = new TextBox { Name = "name" };
         public NamePage(TocWizard w, string title) : base(w)
         {
            // The title doubles as the table-of-contents label. mPageContextID is the topic Help
            // reports while this page is shown, such as "topic_Name".
            mTitle = mTocEntry = title;
            mSubtitle = "Enter a name";
            mPageContextID = "topic_" + title;
            Controls.Add(Box);
         }
         public override void AddSummaryItems(ListView list)
         {
            // The summary row this page adds pairs its title with whatever the box holds.
            mSummaryOption = mTitle;
            mSummaryValue = Box.Text;
            base.AddSummaryItems(list);
         }
         public override PageValidationResult ValidateData()
         {
            if (Box.Text.Length > 0) {
               return PageValidationResult.OK;
            }
            // The message plus Invalid keeps the wizard on this page.
            Dialogs.ShowError("A name is needed.");
            return PageValidationResult.Invalid;
         }
      }

      /// <summary>A page an outside check validates later, through BeginValidateData.</summary>
      private class CheckedPage : TocWzPage
      {
         /// <summary>
         /// Read only when the timer fires, so a step may set it before clicking Next.
         /// </summary>
         public PageValidationResult Answer = PageValidationResult.OK;
         public CheckedPage(TocWizard w) : base(w)
         {
            mTitle = mTocEntry = "Check";
            // With an empty summary option the page adds no summary row. The Ready list ends up
            // holding only the Name row.
            mSummaryOption = string.Empty;
            // Returning true tells the wizard the answer comes later. The timer delivers Answer
            // once, 300 ms on, disposing itself so it never ticks again.
            BeginValidateData += delegate(ValidatePageDataArgs args) {
               Timer t = new Timer { Interval = 300 };
               t.Tick += delegate { t.Dispose(); args.Complete(Answer); };
               t.Start();
               return true;
            };
         }
      }

      private class SummaryPage : TocWzPage
      {
         public readonly ListView List = new ListView { View = View.Details };
         public SummaryPage(TocWizard w) : base(w)
         {
            mTitle = mTocEntry = "Ready";
            mSummaryOption = string.Empty;
            List.Columns.Add("Option");
            List.Columns.Add("Value");
            Controls.Add(List);
         }
         public override void OnActivate()
         {
            // The summary is rebuilt on every activation, so it reflects edits made after going
            // back.
            mWizard.AccumulateSummary(List);
            base.OnActivate();
         }
      }

      private class ThreeStepWizard : TocWizard
      {
         public NamePage NameStep;
         public CheckedPage Check;
         public SummaryPage Summary;
         public bool Finished, Cancelled;
         public ThreeStepWizard()
         {
            // "topic_wizard" is what Help reports on a page with no page topic of its own, as the
            // Check page shows.
            mHelpFileName = "wizard.html";
            mWzContextHelpID = "topic_wizard";
         }
         public override void AddPages()
         {
            mPages.AddPage(NameStep = new NamePage(this, "Name"));
            mPages.AddPage(Check = new CheckedPage(this));
            mPages.AddPage(Summary = new SummaryPage(this));
         }
         public override void DoFinish() { Finished = true; }
         public override void DoCancel(System.ComponentModel.CancelEventArgs e) { Cancelled = true; }
         public TocWzPage Current { get { return mPages.CurrentPage; } }
         public string Title { get { return lblTitle.Text; } }
         public TreeView Toc { get { return tocTOC; } }
         public Button Next { get { return btnNext; } }
         public Button Back { get { return btnBack; } }
         public Button Cancel { get { return BtnCancel; } }
         /// <summary>What a mouse click on the page's entry in the table of contents does.</summary>
         public void ClickToc(TocWzPage page)
         {
            // Simulates the before-select event a mouse click raises. The wizard itself decides
            // whether to move, so an unreachable page can be refused.
            tocTOC_BeforeSelect(tocTOC, new TreeViewCancelEventArgs(page.TocNode, false, TreeViewAction.ByMouse));
         }
      }

      private class TaskWizard : SchedulableTocWizard
      {
         public NamePage Target;
         public SummaryPage Summary;
         public override void AddPages()
         {
            mPages.AddPage(Target = new NamePage(this, "Target"));
            mPages.AddPage(Summary = new SummaryPage(this));
         }
         protected override void SetTaskAction()
         {
            // The scheduled action: powering on a virtual machine, later read back from
            // spec.Action.
            mMethodAction.Name = new MethodName(typeof(Vmomi.VirtualMachine), "PowerOnVM_Task");
         }
         public string Title { get { return Ui.Find<Label>(this, "lblTitle").Text; } }
         public T Get<T>(string name) where T : Control { return Ui.Find<T>(this, name); }
         public void Next() { Get<Button>("btnNext").PerformClick(); }
      }

      private class RecordingHelp : HelpService
      {
         public readonly List<string> Topics = new List<string>();
         /// <summary>
         /// No help directory is provided. ShowHelp only records the topic asked for.
         /// </summary>
         public string StandardHelpDirectory { get { return string.Empty; } }
         public void ShowHelp(string filename, string path, string topicID, string context, string clientVersion)
         {
            Topics.Add(topicID);
         }
      }

      /// <summary>
      /// Runs show, which opens the wizard, and then the steps one per timer tick; a step that
      /// returns false is tried again at the next tick. The message windows that open meanwhile
      /// are closed by a second timer (a timer does not tick again while its handler runs) and
      /// their messages returned.
      /// </summary>
      private static List<string> Drive(Action show, params Func<bool>[] steps)
      {
         List<string> messages = new List<string>();
         int next = 0;
         Exception failure = null;
         using (Timer stepper = new Timer { Interval = 50 })
         using (Timer closer = new Timer { Interval = 50 }) {
            // Records only the first failure, stops further steps and closes every modal form, the
            // wizard included, so show can return.
            Action<Exception> fail = delegate(Exception e) {
               failure = failure ?? e;
               stepper.Stop();
               foreach (Form f in Application.OpenForms.OfType<Form>().Where(f => f.Modal).ToArray()) {
                  f.Close();
               }
            };
            closer.Tick += delegate {
               // The wizard itself is modal too, so it is excluded; only message windows are
               // recorded and closed.
               Form box = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Visible && f.Modal && !(f is TocWizard));
               if (box != null) {
                  messages.Add(box.Controls.Find("mMessage", true).Select(c => c.Text).FirstOrDefault() ?? box.Text);
                  box.Close();
               }
            };
            stepper.Tick += delegate {
               try {
                  // A step returning false stays current and runs again at the next tick. Once all
                  // steps have passed, next stays at steps.Length and ticks do nothing.
                  if (next < steps.Length && steps[next]()) {
                     next++;
                  }
               } catch (Exception e) {
                  fail(e);
               }
            };
            closer.Start();
            stepper.Start();
            // Blocks until the wizard closes. Both timers tick inside its modal loop.
            show();
         }
         if (failure != null) {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
         }
         // A wizard that closed before every step ran fails here.
         Assert.Equal(steps.Length, next);
         return messages;
      }

      [Fact]
      public void TocWizardValidatesEachPageAndMovesByButtonsAndContents()
      {
         RecordingHelp help = new RecordingHelp();
         // The recorder replaces the help service for "5.5", and the old one is put back in
         // finally.
         HelpService before = VpxClient.Common.Globals.HelpServiceManager.Get("5.5");
         VpxClient.Common.Globals.HelpServiceManager.Insert("5.5", help);
         ThreeStepWizard w = new ThreeStepWizard();
         bool ok = false;
         ImageAnimator throbber = null;
         try {
            List<string> messages = Drive(() => ok = w.Run(null),
               () => {
                  throbber = Ui.Find<ImageAnimator>(w, "mWait");
                  Assert.Equal("Name", w.Title);
                  Assert.False(w.Back.Enabled);
                  Assert.Equal(new[] { "Name", "Check", "Ready" }, w.Toc.Nodes.Cast<TreeNode>().Select(n => n.Text));
                  // The next page's entry is drawn normally, while later pages are grayed.
                  Assert.NotEqual(SystemColors.GrayText, w.Check.TocNode.ForeColor);
                  Assert.Equal(SystemColors.GrayText, w.Summary.TocNode.ForeColor);
                  // Clicking the grayed Ready entry does not move the wizard.
                  w.ClickToc(w.Summary);
                  Assert.Same(w.NameStep, w.Current);
                  // With the box empty, validation shows "A name is needed." and the Name page
                  // stays current.
                  w.Next.PerformClick();
                  return true;
               },
               () => {
                  Assert.Same(w.NameStep, w.Current);
                  Ui.Find<Button>(w, "mHelpButton").PerformClick();
                  w.NameStep.Box.Text = "alpha";
                  w.Next.PerformClick();
                  Assert.Same(w.Check, w.Current);
                  Assert.True(w.Back.Enabled);
                  w.Check.Answer = PageValidationResult.Invalid;
                  // An Invalid answer is still pending: the throbber shows and Next stays disabled
                  // until the timer answers.
                  w.Next.PerformClick();
                  Assert.True(throbber.Visible);
                  Assert.False(w.Next.Enabled);
                  return true;
               },
               () => {
                  // The throbber hides once the check answered. Until then this step retries.
                  if (throbber.Visible) {
                     return false;
                  }
                  Assert.Same(w.Check, w.Current);
                  // The Check page has no topic of its own, so Help reports the wizard's topic.
                  Ui.Find<Button>(w, "mHelpButton").PerformClick();
                  w.Check.Answer = PageValidationResult.OK;
                  w.Next.PerformClick();
                  return true;
               },
               () => {
                  if (w.Current != w.Summary) {
                     return false;
                  }
                  Assert.False(throbber.Visible);
                  // On the last page the Next button reads "&Finish".
                  Assert.Equal("&Finish", w.Next.Text);
                  ListViewItem row = w.Summary.List.Items.Cast<ListViewItem>().Single();
                  Assert.Equal(new[] { "Name", "alpha" }, row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                  // Going back through the contents clears the summary page's Complete. Its entry
                  // can still be clicked to return.
                  w.ClickToc(w.NameStep);
                  Assert.Same(w.NameStep, w.Current);
                  Assert.False(w.Summary.Complete);
                  w.ClickToc(w.Summary);
                  Assert.Same(w.Summary, w.Current);
                  w.Back.PerformClick();
                  Assert.Same(w.Check, w.Current);
                  Assert.Equal("&Next >", w.Next.Text);
                  // Next from Check runs the asynchronous check again, now OK, so the next step
                  // waits for the summary.
                  w.Next.PerformClick();
                  return true;
               },
               () => {
                  if (w.Current != w.Summary) {
                     return false;
                  }
                  w.Next.PerformClick();
                  return true;
               });
            Assert.Equal(new[] { "A name is needed." }, messages);
            Assert.True(ok);
            Assert.True(w.Finished);
            // One topic per Help click: the Name page's own, then the wizard's.
            Assert.Equal(new[] { "topic_Name", "topic_wizard" }, help.Topics);
            w.Dispose();

            ThreeStepWizard cancelled = new ThreeStepWizard();
            // Cancel makes Run return false and calls DoCancel, but never DoFinish.
            Drive(() => ok = cancelled.Run(null), () => { cancelled.Cancel.PerformClick(); return true; });
            Assert.False(ok);
            Assert.True(cancelled.Cancelled);
            Assert.False(cancelled.Finished);
            cancelled.Dispose();
         } finally {
            VpxClient.Common.Globals.HelpServiceManager.Insert("5.5", before);
         }
      }

      [Fact]
      public void ScheduledTaskWizardBuildsAndEditsTheSpecInUtc()
      {
         string tz = Environment.GetEnvironmentVariable("TZ");
         // Etc/GMT+5 is UTC−5, since the tz sign is inverted. ClearCachedData makes TimeZoneInfo
         // reread the local zone.
         Environment.SetEnvironmentVariable("TZ", "Etc/GMT+5");
         TimeZoneInfo.ClearCachedData();
         try {
            // IsScheduling adds the scheduling and email pages between the target page and the
            // summary.
            TaskWizard w = new TaskWizard { IsScheduling = true };
            bool ok = false;
            List<string> messages = Drive(() => ok = w.Run(null),
               () => {
                  Assert.Equal(new[] { "Target", "Scheduling a Task", "Email Notifications", "Ready" },
                               w.Get<TreeView>("tocTOC").Nodes.Cast<TreeNode>().Select(n => n.Text));
                  w.Target.Box.Text = "web-01";
                  w.Next();
                  return true;
               },
               () => {
                  Assert.Equal("Scheduling a Task", w.Title);
                  // Next stays disabled until the task has a name.
                  Assert.False(w.Get<Button>("btnNext").Enabled);
                  w.Get<TextBox>("mTaskName").Text = "Nightly";
                  Assert.True(w.Get<Button>("btnNext").Enabled);
                  // A one-time date in the past is refused with the "Future" message.
                  w.Get<DateTimePicker>("mOnceDate").Value = DateTime.Now.AddDays(-1);
                  w.Next();
                  // Index 4 selects the weekly frequency. Clearing every day then makes Next
                  // refuse with the weekly-day message.
                  w.Get<ComboBox>("comboFrequency").SelectedIndex = 4;
                  foreach (string day in new[] { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" }) {
                     w.Get<CheckBox>("mWeekly" + day).Checked = false;
                  }
                  w.Next();
                  Assert.Equal("Scheduling a Task", w.Title);
                  w.Get<CheckBox>("mWeeklyWednesday").Checked = true;
                  // Wednesday 22:30 local is Thursday 03:30 UTC, which is what the spec must hold.
                  w.Get<TextBox>("mWeeklyTime").Text = new DateTime(2000, 1, 1, 22, 30, 0).ToShortTimeString();
                  w.Next();
                  Assert.Equal("Email Notifications", w.Title);
                  w.Get<CheckBox>("mChkNotify").Checked = true;
                  // An address without "@" is refused. Two addresses separated by ";" are then
                  // accepted.
                  w.Get<TextBox>("mTxtEmail").Text = "ops.example.com";
                  w.Next();
                  w.Get<TextBox>("mTxtEmail").Text = "ops@example.com; dev@example.com";
                  w.Next();
                  // The Ready page is the one placed in the page panel.
                  Assert.Same(w.Summary, w.Get<Panel>("pnlPage").Controls[0]);
                  w.Next();
                  return true;
               });
            Assert.Equal(new[] { VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Future,
                                 VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_WeeklyDay,
                                 "\"ops.example.com\" is not a valid email address." }, messages);
            Assert.True(ok);
            ScheduledTaskSpec spec = w.ScheduledTaskSpec;
            Assert.Equal("Nightly", spec.Name);
            Assert.Equal("ops@example.com; dev@example.com", spec.Notification);
            Assert.Equal("PowerOnVM_Task", ((Vmomi.Action.MethodAction)spec.Action).Name.Value);
            WeeklyTaskScheduler weekly = Assert.IsType<WeeklyTaskScheduler>(spec.Scheduler);
            Assert.Equal(new[] { false, false, false, true, false, false, false },
                         new[] { weekly.Monday, weekly.Tuesday, weekly.Wednesday, weekly.Thursday, weekly.Friday, weekly.Saturday, weekly.Sunday });
            // 22:30 at UTC−5 becomes 03:30 UTC, with an interval of 1 week.
            Assert.Equal(new[] { 3, 30, 1 }, new[] { weekly.Hour, weekly.Minute, weekly.Interval });
            w.Dispose();

            TaskWizard edit = new TaskWizard { IsScheduling = true };
            // The spec is in UTC: Thursday 03:00 in the second week, every 2 months. Locally that
            // is the previous day at 22:00.
            edit.ScheduledTaskSpec = new ScheduledTaskSpec {
               Name = "Report", Description = "Monthly report", Notification = "a@example.com",
               Scheduler = new MonthlyByWeekdayTaskScheduler {
                  Offset = MonthlyByWeekdayTaskScheduler.WeekOfMonth.Second,
                  Weekday = MonthlyByWeekdayTaskScheduler.DayOfWeek.Thursday, Hour = 3, Minute = 0, Interval = 2
               }
            };
            Drive(() => ok = edit.Run(null),
               () => {
                  edit.Target.Box.Text = "db-01";
                  edit.Next();
                  Assert.Equal("Report", edit.Get<TextBox>("mTaskName").Text);
                  // Index 5 is the monthly frequency. Offset index 1 is the second week, and the
                  // time shows as local 22:00.
                  Assert.Equal(5, edit.Get<ComboBox>("comboFrequency").SelectedIndex);
                  Assert.True(edit.Get<RadioButton>("mRadioMonthlyWeek").Checked);
                  Assert.Equal(1, edit.Get<ComboBox>("mMonthlyWeekOffset").SelectedIndex);
                  Assert.Equal(2, edit.Get<ComboBox>("mMonthlyWeekDay").SelectedIndex);
                  Assert.Equal(new DateTime(2000, 1, 1, 22, 0, 0).ToShortTimeString(), edit.Get<TextBox>("mMonthlyTime").Text);
                  edit.Get<TextBox>("mMonthlyInterval").Text = "3";
                  edit.Next();
                  Assert.True(edit.Get<CheckBox>("mChkNotify").Checked);
                  Assert.Equal("a@example.com", edit.Get<TextBox>("mTxtEmail").Text);
                  edit.Next();
                  edit.Next();
                  return true;
               });
            Assert.True(ok);
            // Setting null and reading again yields a spec built from the wizard's controls. It
            // keeps name and description, takes the new interval of 3, and converts back to
            // Thursday 03:00 UTC.
            edit.ScheduledTaskSpec = null;
            ScheduledTaskSpec changed = edit.ScheduledTaskSpec;
            Assert.Equal(new[] { "Report", "Monthly report" }, new[] { changed.Name, changed.Description });
            MonthlyByWeekdayTaskScheduler monthly = Assert.IsType<MonthlyByWeekdayTaskScheduler>(changed.Scheduler);
            Assert.Equal(MonthlyByWeekdayTaskScheduler.DayOfWeek.Thursday, monthly.Weekday);
            Assert.Equal(MonthlyByWeekdayTaskScheduler.WeekOfMonth.Second, monthly.Offset);
            Assert.Equal(new[] { 3, 0, 3 }, new[] { monthly.Hour, monthly.Minute, monthly.Interval });
            // A one-time RunAt comes back unchanged through the same set-null-and-read round trip.
            edit.ScheduledTaskSpec = new ScheduledTaskSpec { Scheduler = new OnceTaskScheduler { RunAt = new DateTime(2030, 5, 6, 7, 8, 0) } };
            edit.ScheduledTaskSpec = null;
            Assert.Equal(new DateTime(2030, 5, 6, 7, 8, 0), ((OnceTaskScheduler)edit.ScheduledTaskSpec.Scheduler).RunAt);
            edit.Dispose();
         } finally {
            // Restores TZ and clears the cache so later tests see the original local zone.
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
         }
      }
   }
}
