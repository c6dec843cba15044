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
            mTitle = mTocEntry = title;
            mSubtitle = "Enter a name";
            mPageContextID = "topic_" + title;
            Controls.Add(Box);
         }
         public override void AddSummaryItems(ListView list)
         {
            mSummaryOption = mTitle;
            mSummaryValue = Box.Text;
            base.AddSummaryItems(list);
         }
         public override PageValidationResult ValidateData()
         {
            if (Box.Text.Length > 0) {
               return PageValidationResult.OK;
            }
            Dialogs.ShowError("A name is needed.");
            return PageValidationResult.Invalid;
         }
      }

      /// <summary>A page an outside check validates later, through BeginValidateData.</summary>
      private class CheckedPage : TocWzPage
      {
         public PageValidationResult Answer = PageValidationResult.OK;
         public CheckedPage(TocWizard w) : base(w)
         {
            mTitle = mTocEntry = "Check";
            mSummaryOption = string.Empty;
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
            tocTOC_BeforeSelect(tocTOC, new TreeViewCancelEventArgs(page.TocNode, false, TreeViewAction.ByMouse));
         }
      }

      private class RecordingHelp : HelpService
      {
         public readonly List<string> Topics = new List<string>();
         public string StandardHelpDirectory { get { return string.Empty; } }
         public void ShowHelp(string filename, string path, string topicID, string context, string clientVersion)
         {
            Topics.Add(topicID);
         }
      }

      /// <summary>
      /// Runs show, which opens the wizard, and then the steps one per timer tick; a step that
      /// returns false is tried again at the next tick. The message windows that open meanwhile
      /// are closed and their messages returned.
      /// </summary>
      private static List<string> Drive(Action show, params Func<bool>[] steps)
      {
         List<string> messages = new List<string>();
         int next = 0;
         bool busy = false;
         using (Timer timer = new Timer { Interval = 50 }) {
            timer.Tick += delegate {
               Form box = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Visible && f.Modal && !(f is TocWizard));
               if (box != null) {
                  messages.Add(Ui.Find<Control>(box, "mMessage").Text);
                  box.Close();
                  return;
               }
               if (busy || next >= steps.Length) {
                  return;
               }
               busy = true;
               try {
                  if (steps[next]()) {
                     next++;
                  }
               } finally {
                  busy = false;
               }
            };
            timer.Start();
            show();
         }
         Assert.Equal(steps.Length, next);
         return messages;
      }

      [Fact]
      public void TocWizardValidatesEachPageAndMovesByButtonsAndContents()
      {
         RecordingHelp help = new RecordingHelp();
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
                  Assert.NotEqual(SystemColors.GrayText, w.Check.TocNode.ForeColor);
                  Assert.Equal(SystemColors.GrayText, w.Summary.TocNode.ForeColor);
                  w.ClickToc(w.Summary);
                  Assert.Same(w.NameStep, w.Current);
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
                  w.Next.PerformClick();
                  Assert.True(throbber.Visible);
                  Assert.False(w.Next.Enabled);
                  return true;
               },
               () => {
                  if (throbber.Visible) {
                     return false;
                  }
                  Assert.Same(w.Check, w.Current);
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
                  Assert.Equal("&Finish", w.Next.Text);
                  ListViewItem row = w.Summary.List.Items.Cast<ListViewItem>().Single();
                  Assert.Equal(new[] { "Name", "alpha" }, row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                  w.ClickToc(w.NameStep);
                  Assert.Same(w.NameStep, w.Current);
                  Assert.False(w.Summary.Complete);
                  w.ClickToc(w.Summary);
                  Assert.Same(w.Summary, w.Current);
                  w.Back.PerformClick();
                  Assert.Same(w.Check, w.Current);
                  Assert.Equal("&Next >", w.Next.Text);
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
            Assert.Equal(new[] { "topic_Name", "topic_wizard" }, help.Topics);

            ThreeStepWizard cancelled = new ThreeStepWizard();
            Drive(() => ok = cancelled.Run(null), () => { cancelled.Cancel.PerformClick(); return true; });
            Assert.False(ok);
            Assert.True(cancelled.Cancelled);
            Assert.False(cancelled.Finished);
         } finally {
            VpxClient.Common.Globals.HelpServiceManager.Insert("5.5", before);
         }
      }
   }
}
