/*
 * Implements a wizard page where the user names a task and chooses when it runs: once, after
 * startup, hourly, daily, weekly or monthly. Each frequency has its own panel; all panels sit at
 * one location and SwitchPanels shows the one matching the frequency combo. ValidateData checks
 * the fields on the visible panel. The TaskScheduler getter then builds the matching scheduler
 * object from the controls through InitTaskScheduler, converting local times to UTC and shifting
 * the chosen day or weekday when that conversion crosses midnight. The setter works the other way:
 * InitFromScheduledTask turns the stored UTC values back into local control values, and the field
 * is then cleared so the next read rebuilds from whatever the user edits.
 */
using System; 
using System.Windows.Forms; 
using VpxClientCommon.WizardFramework;
using EvteTo.CustomControls; 
using VpxClientCommon.Localization;
using VpxClientCommon.Util;
using Vmomi.Scheduler;
using VirtualInfrastructure.Utils;

namespace VpxClientCommon.SchedulableWizardFramework
{
   using System.Globalization;

   using VirtualInfrastructure.Utils;

   using Vmomi.Scheduler;

   using VpxClientCommon.Localization;
   using VpxClientCommon.Util;
   using VpxClientCommon.WizardFramework;

   public class WzTaskSchedule : VpxClientCommon.WizardFramework.TocWzPage
   {
      /// <summary>
      /// Positions in comboFrequency. InitTaskScheduler, ValidateData, SwitchPanels and the change
      /// handlers all branch on these, so they must stay in step with the order of the combo's
      /// resource items.
      /// </summary>
      private const int ONCE_INDEX = 0;
      private const int AFTER_STARTUP_INDEX = 1;
      private const int HOURLY_INDEX = 2;
      private const int DAILY_INDEX = 3;
      private const int WEEKLY_INDEX = 4;
      private const int MONTHLY_INDEX = 5;
      /// <summary>
      /// Used in two ways: as the lead time, in minutes, for the default run-once time, and as the
      /// exclusive upper bound (0..59) for the hourly minute field.
      /// </summary>
      private const int NUM_MINUTES_TO_PAD = 60;
      /// <summary>
      /// Upper bound for the monthly day field, and the value that day arithmetic wraps to or from
      /// when a UTC shift moves past either end of the month.
      /// </summary>
      private const int MAX_DAYS_IN_MONTH = 31;

      /// <summary>
      /// Help context id that the constructor assigns to the page.
      /// </summary>
      private const string IDH_SCHEDTASK_SCHEDTASK = "IDH_SCHEDTASK_SCHEDTASK";

      /// <summary>
      /// The panel that is currently shown. SwitchPanels hides this panel before choosing the next
      /// one, so it must never be null; the constructor seeds it with the run-once panel.
      /// </summary>
      private System.Windows.Forms.Panel mCurrentPanel;

      private System.Windows.Forms.Panel mPanelOnce;
      private System.Windows.Forms.GroupBox mBoxOnce;

      private System.Windows.Forms.Panel mPanelStartup;
      private System.Windows.Forms.GroupBox mBoxStartup;
      private EvteTo.CustomControls.NumericTextBox mStartupDelay;
      private System.Windows.Forms.Label labelDelay;

      private System.Windows.Forms.Panel mPanelHourly;
      private System.Windows.Forms.GroupBox mBoxHourly;
      private EvteTo.CustomControls.NumericTextBox mHourlyDelay;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.GroupBox groupBox3;
      private System.Windows.Forms.Label label3;
      private EvteTo.CustomControls.NumericTextBox mHourlyInterval;
      private System.Windows.Forms.Label label2;

      private System.Windows.Forms.Panel mPanelMonthly;
      private System.Windows.Forms.Panel mPanelDaily;

      private System.Windows.Forms.GroupBox mBoxDaily;
      private System.Windows.Forms.TextBox mDailyTime;
      private System.Windows.Forms.GroupBox groupBox4;
      private System.Windows.Forms.Label label4;
      private EvteTo.CustomControls.NumericTextBox mDailyInterval;
      private System.Windows.Forms.Label label5;

      private System.Windows.Forms.Panel mPanelWeekly;
      private System.Windows.Forms.GroupBox groupBox5;
      private System.Windows.Forms.Label label6;
      private EvteTo.CustomControls.NumericTextBox mWeeklyInterval;
      private System.Windows.Forms.Label label7;
      private System.Windows.Forms.GroupBox groupBox2;
      private System.Windows.Forms.TextBox mMonthlyTime;
      private System.Windows.Forms.GroupBox groupBox6;
      private System.Windows.Forms.RadioButton mRadioMonthlyDay;
      private EvteTo.CustomControls.NumericTextBox mMonthlyDay;
      private System.Windows.Forms.RadioButton mRadioMonthlyWeek;
      private System.Windows.Forms.ComboBox mMonthlyWeekDay;
      private System.Windows.Forms.Label label8;
      private System.Windows.Forms.GroupBox groupBox7;
      private System.Windows.Forms.Label label9;
      private EvteTo.CustomControls.NumericTextBox mMonthlyInterval;
      private System.Windows.Forms.Label label10;
      private System.Windows.Forms.ComboBox mMonthlyWeekOffset;

      private System.Windows.Forms.RadioButton mRadioOnceNow;
      private System.Windows.Forms.RadioButton mRadioOnceLater;
      private System.Windows.Forms.Label label11;
      private System.Windows.Forms.Label label12;
      private System.Windows.Forms.DateTimePicker mOnceDate;
      private System.Windows.Forms.TextBox mOnceTime;

      private System.Windows.Forms.Label staticTaskDescription;   
      private System.Windows.Forms.TextBox mTaskDescription;
      private System.Windows.Forms.TextBox mTaskName;
      private System.Windows.Forms.Label staticTaskName;

      /// <summary>
      /// Scheduler built from, or loaded into, the controls. Null means "not built yet", and the
      /// TaskScheduler getter rebuilds it on demand.
      /// </summary>
      private Vmomi.Scheduler.TaskScheduler mTaskScheduler;
      private System.Windows.Forms.Label label13;
      private System.Windows.Forms.ComboBox comboFrequency;
      private System.Windows.Forms.GroupBox groupBox1;
      private System.Windows.Forms.CheckBox mWeeklySunday;
      private System.Windows.Forms.CheckBox mWeeklySaturday;
      private System.Windows.Forms.CheckBox mWeeklyFriday;
      private System.Windows.Forms.CheckBox mWeeklyThursday;
      private System.Windows.Forms.CheckBox mWeeklyWednesday;
      private System.Windows.Forms.CheckBox mWeeklyTuesday;
      private System.Windows.Forms.CheckBox mWeeklyMonday;
      private System.Windows.Forms.TextBox mWeeklyTime;
      
      /// <summary>
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.Container components = null;

      /// <summary>
      /// Set once the run-once date and time have a default, either from GetRunOnceTime or from a
      /// loaded task, so that later page activations do not overwrite what the user or the loaded
      /// task set.
      /// </summary>
      bool runOnceTimeInitialized;

      /// <summary>
      /// Builds the controls, sets localized titles and default times, stacks the frequency panels,
      /// and starts with Next disabled until a task name is typed.
      /// </summary>
      public WzTaskSchedule(VpxClientCommon.WizardFramework.TocWizard myBoss, int depth)
         : base(myBoss)
      {
         InitializeComponent();

         this.mTaskName.MaxLength = 80;
         this.mTaskDescription.MaxLength = 255;

         this.mCurrentPanel = this.mPanelOnce;

         this.mTitle = VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_ScheduleTheTask;
         this.mSubtitle = VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_TheTimeAndRecurrence;
         this.mTocEntry = VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_ScheduleTheTask;

         // Only the time part is used: this formats 12:00 noon in the current culture's short time
         // pattern, and that text becomes the default for all four time boxes.
         mOnceTime.Text = (new DateTime(2005, 12, MAX_DAYS_IN_MONTH, 12, 0, 0)).ToShortTimeString();

         this.mWeeklyTime.Text = this.mOnceTime.Text;
         this.mMonthlyTime.Text = this.mOnceTime.Text;
         this.mDailyTime.Text = this.mOnceTime.Text;

         this.mWeeklyMonday.Text = I18N.GetDayName(DayOfWeek.Monday);
         this.mWeeklyTuesday.Text = I18N.GetDayName(DayOfWeek.Tuesday);
         this.mWeeklyWednesday.Text = I18N.GetDayName(DayOfWeek.Wednesday);
         this.mWeeklyThursday.Text =  I18N.GetDayName(DayOfWeek.Thursday);
         this.mWeeklyFriday.Text =  I18N.GetDayName(DayOfWeek.Friday);
         this.mWeeklySaturday.Text = I18N.GetDayName(DayOfWeek.Saturday);
         this.mWeeklySunday.Text = I18N.GetDayName(DayOfWeek.Sunday);

         // Refills the monthly weekday list in Monday..Sunday order using the same localized names
         // as the weekly checkboxes. Index 0 is Monday and index 6 is Sunday, which is the mapping
         // GetDayOfWeek relies on in both directions.
         this.mMonthlyWeekDay.Items.Clear();
         this.mMonthlyWeekDay.Items.Add(this.mWeeklyMonday.Text);
         this.mMonthlyWeekDay.Items.Add(this.mWeeklyTuesday.Text);
         this.mMonthlyWeekDay.Items.Add(this.mWeeklyWednesday.Text);
         this.mMonthlyWeekDay.Items.Add(this.mWeeklyThursday.Text);
         this.mMonthlyWeekDay.Items.Add(this.mWeeklyFriday.Text);
         this.mMonthlyWeekDay.Items.Add(this.mWeeklySaturday.Text);
         this.mMonthlyWeekDay.Items.Add(this.mWeeklySunday.Text);

         mGroupDepth = depth;
         mWizard.NextEnabled = false;

         this.mTaskName.TextChanged += new EventHandler(this.TaskTextChanged);
         this.mTaskDescription.TextChanged += new EventHandler(this.TaskTextChanged);

         // The initial selection is made before FrequencyChanged is attached, so the handler does
         // not run while the page is still being constructed.
         this.comboFrequency.SelectedIndex = 0;
         this.comboFrequency.SelectedIndexChanged += new EventHandler(this.FrequencyChanged);  

         // Layout is suspended so that moving all five extra panels onto the run-once panel's
         // position is applied in one pass; after this only one panel is visible at a time.
         this.SuspendLayout(); 

         mPanelStartup.Location = mPanelOnce.Location;
         mPanelHourly.Location = mPanelOnce.Location;
         mPanelDaily.Location = mPanelOnce.Location;
         mPanelWeekly.Location = mPanelOnce.Location;
         mPanelMonthly.Location = mPanelOnce.Location;

         mPanelStartup.Visible = false;
         mPanelHourly.Visible = false;
         mPanelDaily.Visible = false;
         mPanelWeekly.Visible = false;
         mPanelMonthly.Visible = false; 
 
         this.ResumeLayout();

        // Defaults the monthly-by-weekday choice to index 0 for both combos (the first week
        // offset, and Monday). SwitchPanels then shows the panel for the initial frequency.
        mMonthlyWeekOffset.SelectedIndex = 0;
        mMonthlyWeekDay.SelectedIndex = 0;
        SwitchPanels();
        

        this.mPageContextID = IDH_SCHEDTASK_SCHEDTASK;
     }

      /// <summary>
      /// Moves the run-once date and time to at least an hour from now, and does so only the first
      /// time the page is activated. Example: at 14:20, if the picker holds an earlier value, it
      /// becomes 15:20 today and the time box shows 15:20 in short time format. A picker value
      /// already at or beyond that point is left alone.
      /// </summary>
      private void GetRunOnceTime()
      {
         if (runOnceTimeInitialized)
            return;

         runOnceTimeInitialized = true;

         DateTime dt = DateTime.Now;
         dt = dt.AddMinutes(NUM_MINUTES_TO_PAD);

         DateTime when = mOnceDate.Value;
         if (mOnceDate.Value >= dt)
            return;

         mOnceDate.Value = dt;
         mOnceTime.Text = dt.ToShortTimeString();
      }

      /// <summary>
      /// Builds the "next run" summary row only when the run-once panel is showing. The row reads
      /// "now" or the formatted date and time; for every other frequency this returns null, and
      /// AddSummaryItems then skips the row.
      /// </summary>
      private ListViewItem GetNextRunSummaryList()
      {
         ListViewItem nextRun = null;
         if(this.mPanelOnce.Visible)
         {
            nextRun = new ListViewItem(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_NextRun);

            if (mRadioOnceNow.Checked)
            {
               nextRun.SubItems.Add(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Now);
            }
            else
            {
               nextRun.SubItems.Add(string.Format(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_NextRunFormat, mOnceDate.Text, mOnceTime.Text));
            }
         }
         return nextRun;
      }

      /// <summary>
      /// Order matters: the base activation runs first, then the run-once default is filled in, and
      /// finally Next is enabled or disabled from the current task name.
      /// </summary>
      public override void  OnActivate()
      {
         base.OnActivate();

         GetRunOnceTime();

         SetEnabledMode();
      }

      /// <summary>
      /// Reads return trimmed text, so a name of only spaces has length zero and keeps Next
      /// disabled.
      /// </summary>
      public string TaskName
      {
         get 
         {
            return mTaskName.Text.Trim();
         }
         set
         {
            this.mTaskName.Text = value;
         }
      }

      public string TaskDescription
      {
         get 
         {
            return mTaskDescription.Text.Trim(); 
         }
         // A null description is ignored, and the existing text stays in place.
         set
         {
            if (value != null)
            {
               this.mTaskDescription.Text = value;
            }
         }
      }

      /// <summary>
      /// Turns the controls for the selected frequency into a scheduler object and stores it in
      /// mTaskScheduler. All recurring times are converted from local time to UTC. The integer
      /// fields are read with Convert.ToInt32, so this expects ValidateData to have accepted the
      /// visible panel first.
      /// </summary>
      private void InitTaskScheduler()
      {
         DateTime dt;

         if (this.comboFrequency.SelectedIndex == ONCE_INDEX)
         {
            OnceTaskScheduler once = OnceTaskScheduler.NewInstance();

            if (mRadioOnceLater.Checked)
            {
               // Strips the picker's time of day to get local midnight on the chosen date, then
               // adds the parsed hour and minute. RunAt stays in local time, unlike the recurring
               // cases below, and InitFromScheduledTask reads it back without conversion. When
               // "now" is selected, RunAt is not set.
               DateTime d = mOnceDate.Value;
               DateTime when = mOnceDate.Value;
               dt = d.Subtract(when.TimeOfDay);

               if (mRadioOnceLater.Checked)
               {
                  DateTime whenTime;
                  ParseDateTime(mOnceTime.Text, out whenTime);
                  dt = dt.AddHours(whenTime.Hour);
                  dt = dt.AddMinutes(whenTime.Minute);
                  once.RunAt = dt;
               }
            }
            mTaskScheduler = once;

         }
         else if (AFTER_STARTUP_INDEX == this.comboFrequency.SelectedIndex)
         {
            AfterStartupTaskScheduler afterStartup = AfterStartupTaskScheduler.NewInstance();
            afterStartup.Minute = Convert.ToInt32(mStartupDelay.Text);
            mTaskScheduler = afterStartup;
         }
         else if (HOURLY_INDEX == this.comboFrequency.SelectedIndex)
         {
            HourlyTaskScheduler hourly = HourlyTaskScheduler.NewInstance();
            DateTime utcNow = DateTime.Now;
            // Builds a local time in the current hour using the chosen minute, then converts it to
            // UTC and keeps only the minute. The minute changes only for zones whose offset is not
            // a whole number of hours; for example, at +05:30 a local minute of 40 is stored as
            // 10.
            DateTime when = new DateTime(utcNow.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, Convert.ToInt32(mHourlyDelay.Text), 0);
            when = when.ToUniversalTime();
            hourly.Minute = when.Minute;   
            hourly.Interval = Convert.ToInt32(mHourlyInterval.Text);
            mTaskScheduler = hourly;
         }
         else if (DAILY_INDEX == this.comboFrequency.SelectedIndex)
         {
            DailyTaskScheduler daily = DailyTaskScheduler.NewInstance();            

            // A time-only string parses onto today's date with unspecified kind, so
            // ToUniversalTime treats it as local. Only the UTC hour and minute are kept.
            ParseDateTime(mDailyTime.Text, out dt);
            dt = dt.ToUniversalTime();
            daily.Hour = dt.Hour;   
            daily.Minute = dt.Minute;
            daily.Interval = Convert.ToInt32(mDailyInterval.Text);

            mTaskScheduler = daily;
         }
         else if (WEEKLY_INDEX == this.comboFrequency.SelectedIndex)
         {
            DateTime localTime;
            // The selected days are rotated whenever converting the time to UTC moves it onto
            // another calendar day. For example, in UTC-5 a local Sunday 22:00 is Monday 03:00
            // UTC; dayDiff is 1, so the Sunday box drives weekly.Monday.
            ParseDateTime(mWeeklyTime.Text, out localTime);
            DateTime utcTime = localTime.ToUniversalTime();

            WeeklyTaskScheduler weekly = WeeklyTaskScheduler.NewInstance();
            int dayDiff = CompareDaysOfMonth(localTime, utcTime);
            if (dayDiff > 0)
            {
               weekly.Monday = mWeeklySunday.Checked;
               weekly.Tuesday = mWeeklyMonday.Checked;
               weekly.Wednesday = mWeeklyTuesday.Checked;
               weekly.Thursday = mWeeklyWednesday.Checked;
               weekly.Friday = mWeeklyThursday.Checked;
               weekly.Saturday = mWeeklyFriday.Checked;
               weekly.Sunday = mWeeklySaturday.Checked;
            }
            else if (dayDiff < 0)
            {
               weekly.Monday = mWeeklyTuesday.Checked;
               weekly.Tuesday = mWeeklyWednesday.Checked;
               weekly.Wednesday = mWeeklyThursday.Checked;
               weekly.Thursday = mWeeklyFriday.Checked;
               weekly.Friday = mWeeklySaturday.Checked;
               weekly.Saturday = mWeeklySunday.Checked;
               weekly.Sunday = mWeeklyMonday.Checked;
            }
            else
            {
               weekly.Monday = mWeeklyMonday.Checked;
               weekly.Tuesday = mWeeklyTuesday.Checked;
               weekly.Wednesday = mWeeklyWednesday.Checked;
               weekly.Thursday = mWeeklyThursday.Checked;
               weekly.Friday = mWeeklyFriday.Checked;
               weekly.Saturday = mWeeklySaturday.Checked;
               weekly.Sunday = mWeeklySunday.Checked;
            }

            // The UTC hour and minute are stored together with the rotated days, so the day and
            // the time describe the same UTC instant.
            weekly.Interval = Convert.ToInt32(mWeeklyInterval.Text); 
            weekly.Hour = utcTime.Hour;  
            weekly.Minute = utcTime.Minute;

            mTaskScheduler = weekly;
         }
         else if (MONTHLY_INDEX == this.comboFrequency.SelectedIndex)
         {
            // dayDiff is computed once and shared by both monthly variants, so the day number and
            // the weekday shift the same way the weekly days do.
            ParseDateTime(mMonthlyTime.Text, out dt);
            DateTime dt2 = dt.ToUniversalTime();
            int dayDiff = CompareDaysOfMonth(dt, dt2);

            if (mRadioMonthlyDay.Checked)
            {
               MonthlyByDayTaskScheduler monthlyByDay = MonthlyByDayTaskScheduler.NewInstance();
               monthlyByDay.Day = Convert.ToInt32(mMonthlyDay.Text);

               // if local time is one day earlier than UTC, schedule day+1
               if (dayDiff > 0)
               {
                  // Wraps past the end of the month to 1. Example: day 31 in a zone west of UTC
                  // with a late local time becomes 32, and then 1.
                  monthlyByDay.Day += 1;
                  if (monthlyByDay.Day > MAX_DAYS_IN_MONTH)
                  {
                     monthlyByDay.Day = 1;
                  }
               }
               // if local time is one day later than UTC, schedule day-1
               else if (dayDiff < 0)
               {
                  monthlyByDay.Day -= 1;
                  if (monthlyByDay.Day < 1)
                  {
                     monthlyByDay.Day = MAX_DAYS_IN_MONTH;
                  }
               }
               mTaskScheduler = monthlyByDay;
            }
            else if (mRadioMonthlyWeek.Checked)
            {
               MonthlyByWeekdayTaskScheduler monthlyByWeek = MonthlyByWeekdayTaskScheduler.NewInstance();
               monthlyByWeek.Offset = GetWeekOfMonth(mMonthlyWeekOffset.SelectedIndex);
               // The index is 0 for Monday through 6 for Sunday, and it wraps at both ends before
               // being mapped to the scheduler's weekday enum.
               int weekday = mMonthlyWeekDay.SelectedIndex;
               // if local time is one day earlier than UTC, schedule day+1
               if (dayDiff > 0)
               {
                  weekday += 1;
                  if (weekday > 6)
                  {
                     weekday = 0;
                  }
               }
               // if local time is one day later than UTC, schedule day-1
               else if (dayDiff < 0)
               {
                  weekday -= 1;
                  if (weekday < 0)
                  {
                     weekday = 6;
                  }
               }
               monthlyByWeek.Weekday = GetDayOfWeek(weekday);
               mTaskScheduler = monthlyByWeek;
            }

            // Both monthly variants take their interval and UTC time from here, so these settings
            // are shared instead of being set in each branch.
            MonthlyTaskScheduler monthly = mTaskScheduler as MonthlyTaskScheduler;
            if (monthly != null)
            {
               monthly.Interval = Convert.ToInt32(mMonthlyInterval.Text);
               monthly.Hour = dt2.Hour;
               monthly.Minute = dt2.Minute;
            }
         }
      }

      /// <summary>
      /// Returns 0 when both dates fall on the same day of the month. Otherwise it returns 1 if
      /// date2 is later than date1 and -1 if it is earlier. Only ticks are compared; the DateTime
      /// kind is ignored. Example: local 22:00 on the 7th against UTC 03:00 on the 8th gives 1.
      /// </summary>
      private static int CompareDaysOfMonth(DateTime date1, DateTime date2)
      {
         int retVal = 0;
         if (date1.Day == date2.Day)
         {
            retVal = 0;
         }
         else if (date2.Subtract(date1).Ticks > 0)
         {
            retVal = 1;
         }
         else
         {
            retVal = -1;
         }
         return retVal;
      }

      /// <summary>
      /// The only condition for Next on this page is a task name that is not blank after trimming.
      /// Field values are checked later in ValidateData.
      /// </summary>
      private void SetEnabledMode()
      {
         mWizard.NextEnabled = this.TaskName.Length > 0;
      }

      /// <summary>
      /// Reading builds the scheduler from the controls when none is cached. Writing loads the
      /// given scheduler into the controls and then clears the cache, so the next read reflects any
      /// edits made after loading rather than the object that was passed in.
      /// </summary>
      public TaskScheduler TaskScheduler
      {
         get
         {
            if (mTaskScheduler == null)
            {
                InitTaskScheduler();
            }
            return mTaskScheduler;
         }
         set
         {
            mTaskScheduler = value;
            InitFromScheduledTask();
            mTaskScheduler = null;
         }
      }
      /// <summary>
      /// Maps a weekday combo index (0 = Monday to 5 = Saturday) to the scheduler enum. Any other
      /// value, including 6 or a negative index, becomes Sunday.
      /// </summary>
      public MonthlyByWeekdayTaskScheduler.DayOfWeek GetDayOfWeek(int sDayOfWeek)
      {
         MonthlyByWeekdayTaskScheduler.DayOfWeek dayOfWeek;
         switch (sDayOfWeek)
         {
            case 0:
               dayOfWeek = MonthlyByWeekdayTaskScheduler.DayOfWeek.Monday;
               break;
            case 1:
               dayOfWeek = MonthlyByWeekdayTaskScheduler.DayOfWeek.Tuesday;
               break;
            case 2:
               dayOfWeek = MonthlyByWeekdayTaskScheduler.DayOfWeek.Wednesday;
               break;
            case 3:
               dayOfWeek = MonthlyByWeekdayTaskScheduler.DayOfWeek.Thursday;
               break;
            case 4:
               dayOfWeek = MonthlyByWeekdayTaskScheduler.DayOfWeek.Friday;
               break;
            case 5:
               dayOfWeek = MonthlyByWeekdayTaskScheduler.DayOfWeek.Saturday;
               break;
            default:
               dayOfWeek = MonthlyByWeekdayTaskScheduler.DayOfWeek.Sunday;
               break;
         }

         return dayOfWeek;
      }
      /// <summary>
      /// Maps a week-offset combo index (0 to 3) to First through Fourth. Any other value becomes
      /// Last, which matches the fifth combo item.
      /// </summary>
      public MonthlyByWeekdayTaskScheduler.WeekOfMonth GetWeekOfMonth(int sWeekOfMonth)
      {
         MonthlyByWeekdayTaskScheduler.WeekOfMonth weekOfMonth;
         switch (sWeekOfMonth)
         {
            case 0:
               weekOfMonth = MonthlyByWeekdayTaskScheduler.WeekOfMonth.First;
               break;
            case 1:
               weekOfMonth = MonthlyByWeekdayTaskScheduler.WeekOfMonth.Second;
               break;
            case 2:
               weekOfMonth = MonthlyByWeekdayTaskScheduler.WeekOfMonth.Third;
               break;
            case 3:
               weekOfMonth = MonthlyByWeekdayTaskScheduler.WeekOfMonth.Fourth;
               break;
            default:
               weekOfMonth = MonthlyByWeekdayTaskScheduler.WeekOfMonth.Last;
               break;
         }
         return weekOfMonth;
      }
      /// <summary>
      /// Inverse of the index-to-enum mapping above: Monday gives 0 and so on. Sunday and any other
      /// value give 6, which is a valid index into the weekday combo.
      /// </summary>
      public int GetDayOfWeek(MonthlyByWeekdayTaskScheduler.DayOfWeek sDayOfWeek)
      {
         int dayOfWeek;
         MonthlyByWeekdayTaskScheduler.DayOfWeek finalOffset = sDayOfWeek;

         switch (finalOffset)
         {
            case MonthlyByWeekdayTaskScheduler.DayOfWeek.Monday:
               dayOfWeek = 0;
               break;
            case MonthlyByWeekdayTaskScheduler.DayOfWeek.Tuesday:
               dayOfWeek = 1;
               break;
            case MonthlyByWeekdayTaskScheduler.DayOfWeek.Wednesday:
               dayOfWeek = 2;
               break;
            case MonthlyByWeekdayTaskScheduler.DayOfWeek.Thursday:
               dayOfWeek = 3;
               break;
            case MonthlyByWeekdayTaskScheduler.DayOfWeek.Friday:
               dayOfWeek = 4;
               break;
            case MonthlyByWeekdayTaskScheduler.DayOfWeek.Saturday:
               dayOfWeek = 5;
               break;

            default:
               dayOfWeek = 6;
               break;
         }

         return dayOfWeek;
      }
      /// <summary>
      /// Inverse of the week-offset mapping: First through Fourth give 0 to 3, and Last or any
      /// other value gives 4.
      /// </summary>
      public int GetWeekOfMonth(MonthlyByWeekdayTaskScheduler.WeekOfMonth sWeekOfMonth)
      {
         int weekOfMonth;
         MonthlyByWeekdayTaskScheduler.WeekOfMonth finalOffset = sWeekOfMonth;
         switch (finalOffset)
         {
            case MonthlyByWeekdayTaskScheduler.WeekOfMonth.First:
               weekOfMonth = 0;
               break;
            case MonthlyByWeekdayTaskScheduler.WeekOfMonth.Second:
               weekOfMonth = 1;
               break;
            case MonthlyByWeekdayTaskScheduler.WeekOfMonth.Third:
               weekOfMonth = 2;
               break;
            case MonthlyByWeekdayTaskScheduler.WeekOfMonth.Fourth:
               weekOfMonth = 3;
               break;
            default:
               weekOfMonth = 4;
               break;
         }
         return weekOfMonth;
      }
      private string HourMinToTimeString(int hour, int min)
      {
         string meridian;
         if (hour == 0)
         {
            hour = 12;
            meridian = "am";
         }
         else if (hour == 12)
         {
            meridian = "pm";
         }
         else if (hour > 12)
         {
            hour -= 12;
            meridian = "pm";
         }
         else
         {
            meridian = "am";
         }

         return "" + hour + ":" + min.ToString("00") + " " + meridian;
      }

      /// <summary>
      /// Parses the localized sample time and formats it again with the current culture's short
      /// time pattern, so the example in the error message matches the format the parser accepts.
      /// </summary>
      private void ShowSampleTimeError()
      {
         string fmt = VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Time;
         string sampleTime = VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_SampleTime;

         DateTime dt;
         ParseDateTime(sampleTime, out dt);

         Dialogs.ShowError( string.Format(fmt, dt.ToString("t", System.Globalization.CultureInfo.CurrentCulture)));
      }

      /// <summary>
      /// Tries every date and time pattern of the current culture, allowing extra whitespace. On
      /// success dt is the parsed value and the method returns true. On failure it returns false
      /// with dt set to the current time. A format error is ignored silently, while any other
      /// exception, such as one caused by null text, is logged.
      /// </summary>
      private bool ParseDateTime(string sText, out DateTime dt)
      {
         bool retVal = false;
         dt = DateTime.Now;
         try
         {
            dt = DateTime.ParseExact(sText,
               System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns(),
               System.Globalization.CultureInfo.CurrentCulture,
               System.Globalization.DateTimeStyles.AllowWhiteSpaces);
            retVal = true;
         }
         catch (System.FormatException)
         {
         }
         catch (Exception exc)
         {
            Log.Trace(exc);
         }
         return retVal;
      }

      /// <summary>
      /// Checks only the fields of the selected frequency. On the first problem it shows an error,
      /// focuses and selects the offending field, and returns Invalid. These checks are what make
      /// the Convert.ToInt32 calls in InitTaskScheduler succeed.
      /// </summary>
      public override PageValidationResult ValidateData()
      {
         DateTime dt;

         if (this.comboFrequency.SelectedIndex == ONCE_INDEX)
         {
            if (mRadioOnceLater.Checked)
            {
               DateTime when;
               DateTime d = mOnceDate.Value;
               dt = d.Subtract(mOnceDate.Value.TimeOfDay);
               if (!ParseDateTime(mOnceTime.Text, out when))
               {
                  ShowSampleTimeError();
                  mOnceTime.Focus();
                  mOnceTime.SelectAll();
                  return PageValidationResult.Invalid;
               }
               dt = dt.AddHours(when.Hour);
               dt = dt.AddMinutes(when.Minute);

               // The rebuilt local date and time must not be in the past. A run-once time that was
               // defaulted an hour ahead can fail this check if the page is left open long enough.
               if (dt < DateTime.Now)
               {
                  Dialogs.ShowError(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Future, VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_InvalidTime);
                  mOnceTime.Focus();
                  mOnceTime.SelectAll();
                  return PageValidationResult.Invalid;
               }
            }
         }
         else if (AFTER_STARTUP_INDEX == this.comboFrequency.SelectedIndex)
         {
            // Passing -1 accepts a delay of zero or more minutes.
            if (!this.IsNumGreaterThan(-1, mStartupDelay.Text))
            {
               Dialogs.ShowError(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Delay);
               mStartupDelay.Focus();
               mStartupDelay.SelectAll();
               return PageValidationResult.Invalid;
            }
         }
         else if (HOURLY_INDEX == this.comboFrequency.SelectedIndex)
         {
            // Accepts minute 0 through 59: greater than -1 and less than 60.
            if (!this.IsNumGreaterThan(-1, mHourlyDelay.Text) || !this.IsNumLessThan(NUM_MINUTES_TO_PAD, mHourlyDelay.Text))
            {
               Dialogs.ShowError(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Minute);
               mHourlyDelay.Focus();
               mHourlyDelay.SelectAll();
               return PageValidationResult.Invalid;
            }
            if (!this.IsNumGreaterThan(0, mHourlyInterval.Text))
            {
               Dialogs.ShowError(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Interval);
               mHourlyInterval.Focus();
               mHourlyInterval.SelectAll();
               return PageValidationResult.Invalid;
            }
         }
         else if (DAILY_INDEX == this.comboFrequency.SelectedIndex)
         {
            if (!this.IsNumGreaterThan(0, mDailyInterval.Text))
            {
               Dialogs.ShowError(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Interval);
               mDailyInterval.Focus();
               mDailyInterval.SelectAll();
               return PageValidationResult.Invalid;
            }
            if (!ParseDateTime(mDailyTime.Text, out dt))
            {
               ShowSampleTimeError();
               mDailyTime.Focus();
               mDailyTime.SelectAll();
               return PageValidationResult.Invalid;
            }
         }
         else if (WEEKLY_INDEX == this.comboFrequency.SelectedIndex)
         {
            if (!this.IsNumGreaterThan(0, mWeeklyInterval.Text))
            {
               Dialogs.ShowError(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Interval);
               mWeeklyInterval.Focus();
               mWeeklyInterval.SelectAll();
               return PageValidationResult.Invalid;
            }
            if (!ParseDateTime(mWeeklyTime.Text, out dt))
            {
               ShowSampleTimeError();
               mWeeklyTime.Focus();
               mWeeklyTime.SelectAll();
               return PageValidationResult.Invalid;
            }
            // At least one weekday box must be checked, otherwise the weekly schedule would never
            // fire.
            if (!(mWeeklyMonday.Checked || mWeeklyTuesday.Checked || mWeeklyWednesday.Checked || mWeeklyThursday.Checked || mWeeklyFriday.Checked || mWeeklySaturday.Checked || mWeeklySunday.Checked))
            {
               Dialogs.ShowError(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_WeeklyDay);
               return PageValidationResult.Invalid;
            }
         }
         else
         {
            if (!ParseDateTime(mMonthlyTime.Text, out dt))
            {
               ShowSampleTimeError();
               mMonthlyTime.Focus();
               mMonthlyTime.SelectAll();
               return PageValidationResult.Invalid;
            }
            if (mRadioMonthlyDay.Checked)
            {
               // Accepts day 1 through 31. Days 29 and above (31 - 2) then prompt a warning about
               // shorter months; choosing Cancel keeps the user on the field.
               if (!this.IsNumGreaterThan(0, mMonthlyDay.Text) || !this.IsNumLessThan(MAX_DAYS_IN_MONTH + 1, mMonthlyDay.Text))
               {
                  Dialogs.ShowError(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_DayBetween);
                  mMonthlyDay.Focus();
                  mMonthlyDay.SelectAll();
                  return PageValidationResult.Invalid;
               }
               if (Convert.ToInt32(mMonthlyDay.Text) >= (MAX_DAYS_IN_MONTH - 2))
               {
                  if (Dialogs.ShowWarning(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_LastDayOfMonth, VpxClientCommonStrings.Common_Util_Warning, MessageBoxButtons.OKCancel, MessageBoxDefaultButton.Button1) == DialogResult.Cancel)
                  {
                     mMonthlyDay.Focus();
                     mMonthlyDay.SelectAll();
                     return PageValidationResult.Invalid;
                  }
               }
            }
            if (!this.IsNumGreaterThan(0, mMonthlyInterval.Text))
            {
               Dialogs.ShowError(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Interval);
               mMonthlyInterval.Focus();
               mMonthlyInterval.SelectAll();
               return PageValidationResult.Invalid;
            }
         }
         return PageValidationResult.OK;
      }

      /// <summary>
      /// Returns true only when s parses as an integer strictly greater than n. Empty, non-numeric
      /// or overflowing text returns false.
      /// </summary>
      private bool IsNumGreaterThan(int n, string s)
      {
         try
         {
            int i = Convert.ToInt32(s);
            if (i <= n)
            {
               return false;
            }
         }
         catch
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Returns true only when s parses as an integer strictly less than n. Unparsable text
      /// returns false, the same way as in IsNumGreaterThan.
      /// </summary>
      private bool IsNumLessThan(int n, string s)
      {
         try
         {
            int i = Convert.ToInt32(s);
            if (i >= n)
            {
               return false;
            }
         }
         catch
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// Reading the property builds a scheduler if none is cached. The cache is cleared right
      /// after, so a later read rebuilds from the controls. MonthlyTaskScheduler is tested as a
      /// single type, which covers both the by-day and by-weekday variants, and anything not
      /// matched earlier is reported as hourly.
      /// </summary>
      private string GetFrequencyDescription()
      {
         TaskScheduler t = TaskScheduler;
         mTaskScheduler = null;

         if (t is OnceTaskScheduler)
         {
            return VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Once;
         }
         else if (t is AfterStartupTaskScheduler)
         {
            return VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_AfterStartup;
         }
         else if (t is MonthlyTaskScheduler)
         {
            return VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Monthly;
         }
         else if (t is WeeklyTaskScheduler)
         {
            return VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Weekly;
         }
         else if (t is DailyTaskScheduler)
         {
            return VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Daily;
         }
         else
         {
            return VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Hourly;
         }
      }

      
      /// <summary>
      /// Adds rows for name, description and frequency, plus the next-run row when one applies.
      /// Name and description are shown untrimmed, exactly as typed.
      /// </summary>
      public override void AddSummaryItems(ListView list)
      {
         ListViewItem item;

         item = new ListViewItem(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_TaskName);
         item.SubItems.Add(mTaskName.Text);
         list.Items.Add(item);

         item = new ListViewItem(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_TaskDescription);
         item.SubItems.Add(mTaskDescription.Text);
         list.Items.Add(item);


         item = new ListViewItem(VpxClientCommonStrings.TaskScheduler_WzTaskSchedule_Frequency);
         item.SubItems.Add(this.GetFrequencyDescription());
         list.Items.Add(item);

         item = this.GetNextRunSummaryList();
         if (item != null)
            list.Items.Add(item);
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         // The designer's component container is disposed only on an explicit dispose, before the
         // base page releases its own resources.
         if( disposing )
         {
            if(components != null)
            {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

      private int ConvertTime(DateTime dtTime)
      {
         dtTime = dtTime.ToUniversalTime();
         DateTime epoch = new DateTime(1970, 1, 1);
         long diff = dtTime.Ticks - epoch.Ticks;
         diff /= TimeSpan.TicksPerSecond;
         int intDiff = (int)(diff);
         return intDiff;
      }

      private string OrdinalToNumber(string ord)
      {
         switch (ord.ToLower())
         {
            case "first": return "1";
            case "second": return "2";
            case "third": return "3";
            case "fourth": return "4";
            case "last": return "5";
         }
         VpxDebug.Assert(false, "Non existent value specified for week");
         return "0";
      }

      #region Component Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WzTaskSchedule));
            this.mPanelOnce = new System.Windows.Forms.Panel();
            this.mBoxOnce = new System.Windows.Forms.GroupBox();
            this.mOnceTime = new System.Windows.Forms.TextBox();
            this.mRadioOnceNow = new System.Windows.Forms.RadioButton();
            this.mRadioOnceLater = new System.Windows.Forms.RadioButton();
            this.mOnceDate = new System.Windows.Forms.DateTimePicker();
            this.label11 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.mPanelMonthly = new System.Windows.Forms.Panel();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.label9 = new System.Windows.Forms.Label();
            this.mMonthlyInterval = new EvteTo.CustomControls.NumericTextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.mMonthlyWeekOffset = new System.Windows.Forms.ComboBox();
            this.mMonthlyWeekDay = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.mRadioMonthlyWeek = new System.Windows.Forms.RadioButton();
            this.mMonthlyDay = new EvteTo.CustomControls.NumericTextBox();
            this.mRadioMonthlyDay = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.mMonthlyTime = new System.Windows.Forms.TextBox();
            this.mPanelStartup = new System.Windows.Forms.Panel();
            this.mBoxStartup = new System.Windows.Forms.GroupBox();
            this.mStartupDelay = new EvteTo.CustomControls.NumericTextBox();
            this.labelDelay = new System.Windows.Forms.Label();
            this.mPanelWeekly = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.mWeeklySunday = new System.Windows.Forms.CheckBox();
            this.mWeeklySaturday = new System.Windows.Forms.CheckBox();
            this.mWeeklyFriday = new System.Windows.Forms.CheckBox();
            this.mWeeklyThursday = new System.Windows.Forms.CheckBox();
            this.mWeeklyWednesday = new System.Windows.Forms.CheckBox();
            this.mWeeklyTuesday = new System.Windows.Forms.CheckBox();
            this.mWeeklyMonday = new System.Windows.Forms.CheckBox();
            this.mWeeklyTime = new System.Windows.Forms.TextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.mWeeklyInterval = new EvteTo.CustomControls.NumericTextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.mPanelHourly = new System.Windows.Forms.Panel();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.mHourlyInterval = new EvteTo.CustomControls.NumericTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.mBoxHourly = new System.Windows.Forms.GroupBox();
            this.mHourlyDelay = new EvteTo.CustomControls.NumericTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.mPanelDaily = new System.Windows.Forms.Panel();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.mDailyInterval = new EvteTo.CustomControls.NumericTextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.mBoxDaily = new System.Windows.Forms.GroupBox();
            this.mDailyTime = new System.Windows.Forms.TextBox();
            this.staticTaskDescription = new System.Windows.Forms.Label();
            this.mTaskDescription = new System.Windows.Forms.TextBox();
            this.mTaskName = new System.Windows.Forms.TextBox();
            this.staticTaskName = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.comboFrequency = new System.Windows.Forms.ComboBox();
            this.mPanelOnce.SuspendLayout();
            this.mBoxOnce.SuspendLayout();
            this.mPanelMonthly.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.mPanelStartup.SuspendLayout();
            this.mBoxStartup.SuspendLayout();
            this.mPanelWeekly.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.mPanelHourly.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.mBoxHourly.SuspendLayout();
            this.mPanelDaily.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.mBoxDaily.SuspendLayout();
            this.SuspendLayout();
            // 
            // mPanelOnce
            // 
            resources.ApplyResources(this.mPanelOnce, "mPanelOnce");
            this.mPanelOnce.Controls.Add(this.mBoxOnce);
            this.mPanelOnce.Name = "mPanelOnce";
            // 
            // mBoxOnce
            // 
            resources.ApplyResources(this.mBoxOnce, "mBoxOnce");
            this.mBoxOnce.Controls.Add(this.mOnceTime);
            this.mBoxOnce.Controls.Add(this.mRadioOnceNow);
            this.mBoxOnce.Controls.Add(this.mRadioOnceLater);
            this.mBoxOnce.Controls.Add(this.mOnceDate);
            this.mBoxOnce.Controls.Add(this.label11);
            this.mBoxOnce.Controls.Add(this.label12);
            this.mBoxOnce.Name = "mBoxOnce";
            this.mBoxOnce.TabStop = false;
            // 
            // mOnceTime
            // 
            resources.ApplyResources(this.mOnceTime, "mOnceTime");
            this.mOnceTime.Name = "mOnceTime";
            this.mOnceTime.TextChanged += new System.EventHandler(this.mOnceTime_ControlsChanged);
            // 
            // mRadioOnceNow
            // 
            resources.ApplyResources(this.mRadioOnceNow, "mRadioOnceNow");
            this.mRadioOnceNow.Name = "mRadioOnceNow";
            this.mRadioOnceNow.TabStop = true;
            this.mRadioOnceNow.CheckedChanged += new System.EventHandler(this.mRadioOnceNow_CheckedChanged);
            // 
            // mRadioOnceLater
            // 
            this.mRadioOnceLater.Checked = true;
            resources.ApplyResources(this.mRadioOnceLater, "mRadioOnceLater");
            this.mRadioOnceLater.Name = "mRadioOnceLater";
            this.mRadioOnceLater.CheckedChanged += new System.EventHandler(this.mOnceTime_ControlsChanged);
            // 
            // mOnceDate
            // 
            this.mOnceDate.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.mOnceDate, "mOnceDate");
            this.mOnceDate.Name = "mOnceDate";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // mPanelMonthly
            // 
            resources.ApplyResources(this.mPanelMonthly, "mPanelMonthly");
            this.mPanelMonthly.Controls.Add(this.groupBox7);
            this.mPanelMonthly.Controls.Add(this.groupBox6);
            this.mPanelMonthly.Controls.Add(this.groupBox2);
            this.mPanelMonthly.Name = "mPanelMonthly";
            // 
            // groupBox7
            // 
            resources.ApplyResources(this.groupBox7, "groupBox7");
            this.groupBox7.Controls.Add(this.label9);
            this.groupBox7.Controls.Add(this.mMonthlyInterval);
            this.groupBox7.Controls.Add(this.label10);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.TabStop = false;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // mMonthlyInterval
            // 
            this.mMonthlyInterval.Default = 0;
            this.mMonthlyInterval.DontShowDefaultIfBlankText = false;
            resources.ApplyResources(this.mMonthlyInterval, "mMonthlyInterval");
            this.mMonthlyInterval.Max = 2147483647;
            this.mMonthlyInterval.Min = -2147483648;
            this.mMonthlyInterval.Name = "mMonthlyInterval";
            this.mMonthlyInterval.Value = 1;
            this.mMonthlyInterval.TextChanged += new System.EventHandler(this.mMonthlyControls_TextChanged);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // groupBox6
            // 
            resources.ApplyResources(this.groupBox6, "groupBox6");
            this.groupBox6.Controls.Add(this.mMonthlyWeekOffset);
            this.groupBox6.Controls.Add(this.mMonthlyWeekDay);
            this.groupBox6.Controls.Add(this.label8);
            this.groupBox6.Controls.Add(this.mRadioMonthlyWeek);
            this.groupBox6.Controls.Add(this.mMonthlyDay);
            this.groupBox6.Controls.Add(this.mRadioMonthlyDay);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.TabStop = false;
            // 
            // mMonthlyWeekOffset
            // 
            this.mMonthlyWeekOffset.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.mMonthlyWeekOffset, "mMonthlyWeekOffset");
            this.mMonthlyWeekOffset.Items.AddRange(new object[] {
            resources.GetString("mMonthlyWeekOffset.Items"),
            resources.GetString("mMonthlyWeekOffset.Items1"),
            resources.GetString("mMonthlyWeekOffset.Items2"),
            resources.GetString("mMonthlyWeekOffset.Items3"),
            resources.GetString("mMonthlyWeekOffset.Items4")});
            this.mMonthlyWeekOffset.Name = "mMonthlyWeekOffset";
            // 
            // mMonthlyWeekDay
            // 
            this.mMonthlyWeekDay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.mMonthlyWeekDay, "mMonthlyWeekDay");
            this.mMonthlyWeekDay.Items.AddRange(new object[] {
            resources.GetString("mMonthlyWeekDay.Items"),
            resources.GetString("mMonthlyWeekDay.Items1"),
            resources.GetString("mMonthlyWeekDay.Items2"),
            resources.GetString("mMonthlyWeekDay.Items3"),
            resources.GetString("mMonthlyWeekDay.Items4"),
            resources.GetString("mMonthlyWeekDay.Items5"),
            resources.GetString("mMonthlyWeekDay.Items6")});
            this.mMonthlyWeekDay.Name = "mMonthlyWeekDay";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // mRadioMonthlyWeek
            // 
            resources.ApplyResources(this.mRadioMonthlyWeek, "mRadioMonthlyWeek");
            this.mRadioMonthlyWeek.Name = "mRadioMonthlyWeek";
            this.mRadioMonthlyWeek.CheckedChanged += new System.EventHandler(this.mRadioMonthlyWeek_CheckedChanged);
            // 
            // mMonthlyDay
            // 
            this.mMonthlyDay.Default = 0;
            this.mMonthlyDay.DontShowDefaultIfBlankText = false;
            resources.ApplyResources(this.mMonthlyDay, "mMonthlyDay");
            this.mMonthlyDay.Max = 2147483647;
            this.mMonthlyDay.Min = -2147483648;
            this.mMonthlyDay.Name = "mMonthlyDay";
            this.mMonthlyDay.Value = 15;
            this.mMonthlyDay.TextChanged += new System.EventHandler(this.mMonthlyControls_TextChanged);
            // 
            // mRadioMonthlyDay
            // 
            this.mRadioMonthlyDay.Checked = true;
            resources.ApplyResources(this.mRadioMonthlyDay, "mRadioMonthlyDay");
            this.mRadioMonthlyDay.Name = "mRadioMonthlyDay";
            this.mRadioMonthlyDay.TabStop = true;
            this.mRadioMonthlyDay.CheckedChanged += new System.EventHandler(this.mRadioMonthlyDay_CheckedChanged);
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.mMonthlyTime);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // mMonthlyTime
            // 
            resources.ApplyResources(this.mMonthlyTime, "mMonthlyTime");
            this.mMonthlyTime.Name = "mMonthlyTime";
            this.mMonthlyTime.TextChanged += new System.EventHandler(this.mMonthlyControls_TextChanged);
            // 
            // mPanelStartup
            // 
            resources.ApplyResources(this.mPanelStartup, "mPanelStartup");
            this.mPanelStartup.Controls.Add(this.mBoxStartup);
            this.mPanelStartup.Name = "mPanelStartup";
            // 
            // mBoxStartup
            // 
            resources.ApplyResources(this.mBoxStartup, "mBoxStartup");
            this.mBoxStartup.Controls.Add(this.mStartupDelay);
            this.mBoxStartup.Controls.Add(this.labelDelay);
            this.mBoxStartup.Name = "mBoxStartup";
            this.mBoxStartup.TabStop = false;
            // 
            // mStartupDelay
            // 
            this.mStartupDelay.Default = 0;
            this.mStartupDelay.DontShowDefaultIfBlankText = false;
            resources.ApplyResources(this.mStartupDelay, "mStartupDelay");
            this.mStartupDelay.Max = 2147483647;
            this.mStartupDelay.Min = -2147483648;
            this.mStartupDelay.Name = "mStartupDelay";
            this.mStartupDelay.Value = 0;
            this.mStartupDelay.TextChanged += new System.EventHandler(this.mStartupDelay_TextChanged);
            // 
            // labelDelay
            // 
            resources.ApplyResources(this.labelDelay, "labelDelay");
            this.labelDelay.Name = "labelDelay";
            // 
            // mPanelWeekly
            // 
            resources.ApplyResources(this.mPanelWeekly, "mPanelWeekly");
            this.mPanelWeekly.Controls.Add(this.groupBox1);
            this.mPanelWeekly.Controls.Add(this.groupBox5);
            this.mPanelWeekly.Name = "mPanelWeekly";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.mWeeklySunday);
            this.groupBox1.Controls.Add(this.mWeeklySaturday);
            this.groupBox1.Controls.Add(this.mWeeklyFriday);
            this.groupBox1.Controls.Add(this.mWeeklyThursday);
            this.groupBox1.Controls.Add(this.mWeeklyWednesday);
            this.groupBox1.Controls.Add(this.mWeeklyTuesday);
            this.groupBox1.Controls.Add(this.mWeeklyMonday);
            this.groupBox1.Controls.Add(this.mWeeklyTime);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // mWeeklySunday
            // 
            this.mWeeklySunday.Checked = true;
            this.mWeeklySunday.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.mWeeklySunday, "mWeeklySunday");
            this.mWeeklySunday.Name = "mWeeklySunday";
            this.mWeeklySunday.CheckedChanged += new System.EventHandler(this.mWeeklyControls_StateChanged);
            // 
            // mWeeklySaturday
            // 
            this.mWeeklySaturday.Checked = true;
            this.mWeeklySaturday.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.mWeeklySaturday, "mWeeklySaturday");
            this.mWeeklySaturday.Name = "mWeeklySaturday";
            this.mWeeklySaturday.CheckedChanged += new System.EventHandler(this.mWeeklyControls_StateChanged);
            // 
            // mWeeklyFriday
            // 
            this.mWeeklyFriday.Checked = true;
            this.mWeeklyFriday.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.mWeeklyFriday, "mWeeklyFriday");
            this.mWeeklyFriday.Name = "mWeeklyFriday";
            this.mWeeklyFriday.CheckedChanged += new System.EventHandler(this.mWeeklyControls_StateChanged);
            // 
            // mWeeklyThursday
            // 
            this.mWeeklyThursday.Checked = true;
            this.mWeeklyThursday.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.mWeeklyThursday, "mWeeklyThursday");
            this.mWeeklyThursday.Name = "mWeeklyThursday";
            this.mWeeklyThursday.CheckedChanged += new System.EventHandler(this.mWeeklyControls_StateChanged);
            // 
            // mWeeklyWednesday
            // 
            this.mWeeklyWednesday.Checked = true;
            this.mWeeklyWednesday.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.mWeeklyWednesday, "mWeeklyWednesday");
            this.mWeeklyWednesday.Name = "mWeeklyWednesday";
            this.mWeeklyWednesday.CheckedChanged += new System.EventHandler(this.mWeeklyControls_StateChanged);
            // 
            // mWeeklyTuesday
            // 
            this.mWeeklyTuesday.Checked = true;
            this.mWeeklyTuesday.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.mWeeklyTuesday, "mWeeklyTuesday");
            this.mWeeklyTuesday.Name = "mWeeklyTuesday";
            this.mWeeklyTuesday.CheckedChanged += new System.EventHandler(this.mWeeklyControls_StateChanged);
            // 
            // mWeeklyMonday
            // 
            this.mWeeklyMonday.Checked = true;
            this.mWeeklyMonday.CheckState = System.Windows.Forms.CheckState.Checked;
            resources.ApplyResources(this.mWeeklyMonday, "mWeeklyMonday");
            this.mWeeklyMonday.Name = "mWeeklyMonday";
            this.mWeeklyMonday.CheckedChanged += new System.EventHandler(this.mWeeklyControls_StateChanged);
            // 
            // mWeeklyTime
            // 
            resources.ApplyResources(this.mWeeklyTime, "mWeeklyTime");
            this.mWeeklyTime.Name = "mWeeklyTime";
            this.mWeeklyTime.TextChanged += new System.EventHandler(this.mWeeklyControls_StateChanged);
            // 
            // groupBox5
            // 
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Controls.Add(this.label6);
            this.groupBox5.Controls.Add(this.mWeeklyInterval);
            this.groupBox5.Controls.Add(this.label7);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // mWeeklyInterval
            // 
            this.mWeeklyInterval.Default = 0;
            this.mWeeklyInterval.DontShowDefaultIfBlankText = false;
            resources.ApplyResources(this.mWeeklyInterval, "mWeeklyInterval");
            this.mWeeklyInterval.Max = 2147483647;
            this.mWeeklyInterval.Min = -2147483648;
            this.mWeeklyInterval.Name = "mWeeklyInterval";
            this.mWeeklyInterval.Value = 1;
            this.mWeeklyInterval.TextChanged += new System.EventHandler(this.mWeeklyControls_StateChanged);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // mPanelHourly
            // 
            resources.ApplyResources(this.mPanelHourly, "mPanelHourly");
            this.mPanelHourly.Controls.Add(this.groupBox3);
            this.mPanelHourly.Controls.Add(this.mBoxHourly);
            this.mPanelHourly.Name = "mPanelHourly";
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.mHourlyInterval);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // mHourlyInterval
            // 
            this.mHourlyInterval.Default = 0;
            this.mHourlyInterval.DontShowDefaultIfBlankText = false;
            resources.ApplyResources(this.mHourlyInterval, "mHourlyInterval");
            this.mHourlyInterval.Max = 2147483647;
            this.mHourlyInterval.Min = -2147483648;
            this.mHourlyInterval.Name = "mHourlyInterval";
            this.mHourlyInterval.Value = 1;
            this.mHourlyInterval.TextChanged += new System.EventHandler(this.mHourlyControls_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // mBoxHourly
            // 
            resources.ApplyResources(this.mBoxHourly, "mBoxHourly");
            this.mBoxHourly.Controls.Add(this.mHourlyDelay);
            this.mBoxHourly.Controls.Add(this.label1);
            this.mBoxHourly.Name = "mBoxHourly";
            this.mBoxHourly.TabStop = false;
            // 
            // mHourlyDelay
            // 
            this.mHourlyDelay.Default = 0;
            this.mHourlyDelay.DontShowDefaultIfBlankText = false;
            resources.ApplyResources(this.mHourlyDelay, "mHourlyDelay");
            this.mHourlyDelay.Max = 2147483647;
            this.mHourlyDelay.Min = -2147483648;
            this.mHourlyDelay.Name = "mHourlyDelay";
            this.mHourlyDelay.Value = 0;
            this.mHourlyDelay.TextChanged += new System.EventHandler(this.mHourlyControls_TextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // mPanelDaily
            // 
            resources.ApplyResources(this.mPanelDaily, "mPanelDaily");
            this.mPanelDaily.Controls.Add(this.groupBox4);
            this.mPanelDaily.Controls.Add(this.mBoxDaily);
            this.mPanelDaily.Name = "mPanelDaily";
            // 
            // groupBox4
            // 
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Controls.Add(this.label4);
            this.groupBox4.Controls.Add(this.mDailyInterval);
            this.groupBox4.Controls.Add(this.label5);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // mDailyInterval
            // 
            this.mDailyInterval.Default = 0;
            this.mDailyInterval.DontShowDefaultIfBlankText = false;
            resources.ApplyResources(this.mDailyInterval, "mDailyInterval");
            this.mDailyInterval.Max = 2147483647;
            this.mDailyInterval.Min = -2147483648;
            this.mDailyInterval.Name = "mDailyInterval";
            this.mDailyInterval.Value = 1;
            this.mDailyInterval.TextChanged += new System.EventHandler(this.mDailyControls_TextChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // mBoxDaily
            // 
            resources.ApplyResources(this.mBoxDaily, "mBoxDaily");
            this.mBoxDaily.Controls.Add(this.mDailyTime);
            this.mBoxDaily.Name = "mBoxDaily";
            this.mBoxDaily.TabStop = false;
            // 
            // mDailyTime
            // 
            resources.ApplyResources(this.mDailyTime, "mDailyTime");
            this.mDailyTime.Name = "mDailyTime";
            this.mDailyTime.TextChanged += new System.EventHandler(this.mDailyControls_TextChanged);
            // 
            // staticTaskDescription
            // 
            resources.ApplyResources(this.staticTaskDescription, "staticTaskDescription");
            this.staticTaskDescription.Name = "staticTaskDescription";
            // 
            // mTaskDescription
            // 
            resources.ApplyResources(this.mTaskDescription, "mTaskDescription");
            this.mTaskDescription.Name = "mTaskDescription";
            // 
            // mTaskName
            // 
            resources.ApplyResources(this.mTaskName, "mTaskName");
            this.mTaskName.Name = "mTaskName";
            // 
            // staticTaskName
            // 
            resources.ApplyResources(this.staticTaskName, "staticTaskName");
            this.staticTaskName.Name = "staticTaskName";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // comboFrequency
            // 
            this.comboFrequency.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboFrequency, "comboFrequency");
            this.comboFrequency.Items.AddRange(new object[] {
            resources.GetString("comboFrequency.Items"),
            resources.GetString("comboFrequency.Items1"),
            resources.GetString("comboFrequency.Items2"),
            resources.GetString("comboFrequency.Items3"),
            resources.GetString("comboFrequency.Items4"),
            resources.GetString("comboFrequency.Items5")});
            this.comboFrequency.Name = "comboFrequency";
            // 
            // WzTaskSchedule
            // 
            this.Controls.Add(this.mPanelMonthly);
            this.Controls.Add(this.mPanelWeekly);
            this.Controls.Add(this.mPanelHourly);
            this.Controls.Add(this.mPanelDaily);
            this.Controls.Add(this.mPanelStartup);
            this.Controls.Add(this.mPanelOnce);
            this.Controls.Add(this.mTaskName);
            this.Controls.Add(this.comboFrequency);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.staticTaskName);
            this.Controls.Add(this.mTaskDescription);
            this.Controls.Add(this.staticTaskDescription);
            resources.ApplyResources(this, "$this");
            this.Name = "WzTaskSchedule";
            this.mPanelOnce.ResumeLayout(false);
            this.mBoxOnce.ResumeLayout(false);
            this.mBoxOnce.PerformLayout();
            this.mPanelMonthly.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupBox7.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.mPanelStartup.ResumeLayout(false);
            this.mBoxStartup.ResumeLayout(false);
            this.mBoxStartup.PerformLayout();
            this.mPanelWeekly.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.mPanelHourly.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.mBoxHourly.ResumeLayout(false);
            this.mBoxHourly.PerformLayout();
            this.mPanelDaily.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.mBoxDaily.ResumeLayout(false);
            this.mBoxDaily.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

      }
      #endregion

      /// <summary>
      /// A frequency change swaps the visible panel and refreshes the Next button.
      /// </summary>
      private void FrequencyChanged(object sender, EventArgs e)
      {
         this.SwitchPanels();
         SetEnabledMode();
      }
      
      /// <summary>
      /// Fills the controls from mTaskScheduler, and the frequency combo selection alone decides
      /// which panel is shown. Stored hours and minutes are UTC: they are placed on today's date
      /// with unspecified kind, and ToLocalTime treats that as UTC. Day and weekday shifts are the
      /// reverse of those in InitTaskScheduler, so a schedule saved from this page shows the same
      /// local choices when it is loaded again.
      /// </summary>
      private void InitFromScheduledTask()
      {
         var dtInfo = I18N.GetDTFormat();

         if (mTaskScheduler is MonthlyTaskScheduler)
         {
            this.comboFrequency.SelectedIndex = MONTHLY_INDEX;
            MonthlyTaskScheduler monthly = mTaskScheduler as MonthlyTaskScheduler;
            DateTime utcNow = DateTime.Now;
            DateTime utcTime = new DateTime(utcNow.Year, DateTime.Now.Month, DateTime.Now.Day, monthly.Hour, monthly.Minute, 0);
            DateTime localTime = utcTime.ToLocalTime();
            // dayDiff is positive when the UTC time is later than local time, which means local
            // time is still on the previous calendar day. Example: UTC 01:00 in UTC-5 is 20:00
            // local the day before, so a stored day of 16 is shown as 15.
            int dayDiff = CompareDaysOfMonth(localTime, utcTime);

            if (mTaskScheduler is MonthlyByDayTaskScheduler)
            {
               mRadioMonthlyDay.Checked = true;
               MonthlyByDayTaskScheduler monthlyByDay = (mTaskScheduler as MonthlyByDayTaskScheduler);
               int day = monthlyByDay.Day;
               // if local is one day behind UTC, show day-1
               if (dayDiff > 0)
               {
                  day -= 1;
                  if (day < 1)
                  {
                     day = MAX_DAYS_IN_MONTH;
                  }
               }
               // if local is one day ahead of UTC, show day+1
               else if (dayDiff < 0)
               {
                  day += 1;
                  if (day > MAX_DAYS_IN_MONTH)
                  {
                     day = 1;
                  }
               }
               this.mMonthlyDay.Text = day.ToString();
            }
            else if (mTaskScheduler is MonthlyByWeekdayTaskScheduler)
            {
               mRadioMonthlyWeek.Checked = true;
               MonthlyByWeekdayTaskScheduler monthlyByWeek = mTaskScheduler as MonthlyByWeekdayTaskScheduler;
               // The stored offset and weekday are turned back into combo indices; the weekday
               // index then wraps within 0..6 in the opposite direction to the one used when
               // saving.
               mMonthlyWeekOffset.SelectedIndex = GetWeekOfMonth(monthlyByWeek.Offset);
               int dayOfWeek = GetDayOfWeek(monthlyByWeek.Weekday);
               // if local is one day behind UTC, show day-1
               if (dayDiff > 0)
               {
                  dayOfWeek -= 1;
                  if (dayOfWeek < 0)
                  {
                     dayOfWeek = 6;
                  }
               }
               // if local is one day ahead of UTC, show day+1
               else if (dayDiff < 0)
               {
                  dayOfWeek += 1;
                  if (dayOfWeek > 6)
                  {
                     dayOfWeek = 0;
                  }
               }
               this.mMonthlyWeekDay.SelectedIndex = dayOfWeek;
            }
            this.mMonthlyTime.Text = localTime.ToString("t", dtInfo);
            this.mMonthlyInterval.Text = monthly.Interval.ToString();
         }
         else if (mTaskScheduler is WeeklyTaskScheduler)
         {
            this.comboFrequency.SelectedIndex = WEEKLY_INDEX;
            WeeklyTaskScheduler weekly = mTaskScheduler as WeeklyTaskScheduler;
            // Built from the UTC date. Example: Monday 03:00 UTC in UTC-5 becomes local Sunday
            // 22:00, dayDiff is 1, and the Sunday box takes weekly.Monday.
            DateTime utcNow = DateTime.UtcNow;
            DateTime when = new DateTime(utcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, weekly.Hour, weekly.Minute, 0);
            DateTime localTime = when.ToLocalTime();
            this.mWeeklyTime.Text = localTime.ToString("t", dtInfo);
            this.mWeeklyInterval.Text = weekly.Interval.ToString();
            int dayDiff = CompareDaysOfMonth(localTime, when);
            if (dayDiff > 0)
            {
               this.mWeeklyMonday.Checked = weekly.Tuesday;
               this.mWeeklyTuesday.Checked = weekly.Wednesday;
               this.mWeeklyWednesday.Checked = weekly.Thursday;
               this.mWeeklyThursday.Checked = weekly.Friday;
               this.mWeeklyFriday.Checked = weekly.Saturday;
               this.mWeeklySaturday.Checked = weekly.Sunday;
               this.mWeeklySunday.Checked = weekly.Monday;
            }
            else if (dayDiff < 0)
            {
               this.mWeeklyMonday.Checked = weekly.Sunday;
               this.mWeeklyTuesday.Checked = weekly.Monday;
               this.mWeeklyWednesday.Checked = weekly.Tuesday;
               this.mWeeklyThursday.Checked = weekly.Wednesday;
               this.mWeeklyFriday.Checked = weekly.Thursday;
               this.mWeeklySaturday.Checked = weekly.Friday;
               this.mWeeklySunday.Checked = weekly.Saturday;
            }
            else
            {
               this.mWeeklyMonday.Checked = weekly.Monday;
               this.mWeeklyTuesday.Checked = weekly.Tuesday;
               this.mWeeklyWednesday.Checked = weekly.Wednesday;
               this.mWeeklyThursday.Checked = weekly.Thursday;
               this.mWeeklyFriday.Checked = weekly.Friday;
               this.mWeeklySaturday.Checked = weekly.Saturday;
               this.mWeeklySunday.Checked = weekly.Sunday;
            }
         }
         else if (mTaskScheduler is DailyTaskScheduler)
         {
            this.comboFrequency.SelectedIndex = DAILY_INDEX;
            DailyTaskScheduler daily = mTaskScheduler as DailyTaskScheduler;
            DateTime utcNow = DateTime.Now;
            DateTime when = new DateTime(utcNow.Year, DateTime.Now.Month, DateTime.Now.Day, daily.Hour, daily.Minute, 0);
            when = when.ToLocalTime();
            this.mDailyTime.Text = when.ToString("t", dtInfo);
            this.mDailyInterval.Text = daily.Interval.ToString();
         }
         else if (mTaskScheduler is HourlyTaskScheduler)
         {
            this.comboFrequency.SelectedIndex = HOURLY_INDEX;
            HourlyTaskScheduler hourly = mTaskScheduler as HourlyTaskScheduler;
            DateTime utcNow = DateTime.Now;
            // Only the minute of the converted time is shown. It differs from the stored minute
            // only for zones whose offset is not a whole number of hours.
            DateTime when = new DateTime(utcNow.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, hourly.Minute, 0);
            when = when.ToLocalTime();
            this.mHourlyDelay.Text = (when.Minute).ToString();
            this.mHourlyInterval.Text = hourly.Interval.ToString();
         }
         else if (mTaskScheduler is OnceTaskScheduler)
         {
            this.comboFrequency.SelectedIndex = ONCE_INDEX;
            OnceTaskScheduler once = mTaskScheduler as OnceTaskScheduler;
            mRadioOnceLater.Checked = true;
            // A missing RunAt falls back to the current time. Setting the flag stops the first
            // activation from moving this time an hour ahead.
            DateTime val = once.RunAt ?? DateTime.Now;
            this.mOnceTime.Text = val.ToString("t", dtInfo);
            this.mOnceDate.Value = val.Date;
            runOnceTimeInitialized = true;
         }
         else if (mTaskScheduler is AfterStartupTaskScheduler)
         {
            this.comboFrequency.SelectedIndex = AFTER_STARTUP_INDEX;
            AfterStartupTaskScheduler afterStartup = mTaskScheduler as AfterStartupTaskScheduler;
            this.mStartupDelay.Text = afterStartup.Minute.ToString();
         }
         SwitchPanels();
      }

      /// <summary>
      /// Hides the current panel and shows the one for the selected frequency. If no item is
      /// selected, none of the branches match and the previous panel is shown again.
      /// </summary>
      private void SwitchPanels()
      {
         mCurrentPanel.Visible = false;

         if (this.comboFrequency.SelectedIndex == ONCE_INDEX)
         {
            mCurrentPanel = mPanelOnce;
         }
         else if (AFTER_STARTUP_INDEX == this.comboFrequency.SelectedIndex)
         {
            mCurrentPanel = mPanelStartup;
         }
         else if (HOURLY_INDEX == this.comboFrequency.SelectedIndex)
         {
            mCurrentPanel = mPanelHourly;
         }
         else if (DAILY_INDEX == this.comboFrequency.SelectedIndex)
         {
            mCurrentPanel = mPanelDaily;
         }
         else if (WEEKLY_INDEX == this.comboFrequency.SelectedIndex)
         {
            mCurrentPanel = mPanelWeekly;
         }
         else if (MONTHLY_INDEX == this.comboFrequency.SelectedIndex)
         {
            mCurrentPanel = mPanelMonthly;
         }

         mCurrentPanel.Visible = true;
      }

      /// <summary>
      /// Enables the day field only while by-day is chosen, and refreshes Next only if monthly is
      /// the active frequency.
      /// </summary>
      private void mRadioMonthlyDay_CheckedChanged(object sender, EventArgs e)
      {
         this.mMonthlyDay.Enabled = mRadioMonthlyDay.Checked;
         CheckAndSetEnabledMode(WzTaskSchedule.MONTHLY_INDEX);
      }

      /// <summary>
      /// The two monthly radio buttons share a group box, so checking one clears the other. This
      /// keeps the day field and the weekday combos enabled only for the option that is selected.
      /// </summary>
      private void mRadioMonthlyWeek_CheckedChanged(object sender, EventArgs e)
      {
         this.mMonthlyDay.Enabled = mRadioMonthlyDay.Checked;
         this.mMonthlyWeekOffset.Enabled = mRadioMonthlyWeek.Checked;
         this.mMonthlyWeekDay.Enabled = mRadioMonthlyWeek.Checked;
      }

      /// <summary>
      /// The date and time inputs are usable only while the "later" option is checked.
      /// </summary>
      private void mRadioOnceNow_CheckedChanged(object sender, EventArgs e)
      {
         this.mOnceTime.Enabled = mRadioOnceLater.Checked;
         this.mOnceDate.Enabled = mRadioOnceLater.Checked;
      }

      private void TaskTextChanged(object sender, EventArgs e)
      {
         this.SetEnabledMode();
      }

      /// <summary>
      /// Change events from a hidden panel do not affect Next; only the panel of the active
      /// frequency triggers a refresh.
      /// </summary>
      private void CheckAndSetEnabledMode(int checkForIndex)
      {
         if (checkForIndex == this.comboFrequency.SelectedIndex)
            SetEnabledMode();
      }

      /// <summary>
      /// Raised by the run-once time box and the "later" radio button.
      /// </summary>
      private void mOnceTime_ControlsChanged(object sender, EventArgs e)
      {
         CheckAndSetEnabledMode(ONCE_INDEX);
      }

      private void mStartupDelay_TextChanged(object sender, EventArgs e)
      {
         CheckAndSetEnabledMode(AFTER_STARTUP_INDEX);
      }

      private void mHourlyControls_TextChanged(object sender, EventArgs e)
      {
         CheckAndSetEnabledMode(HOURLY_INDEX);
      }

      private void mDailyControls_TextChanged(object sender, EventArgs e)
      {
         CheckAndSetEnabledMode(DAILY_INDEX);
      }

      /// <summary>
      /// Shared by the weekday boxes, the weekly time and the weekly interval.
      /// </summary>
      private void mWeeklyControls_StateChanged(object sender, EventArgs e)
      {
         CheckAndSetEnabledMode(WEEKLY_INDEX);
      }

      /// <summary>
      /// Shared by the monthly interval, day and time fields.
      /// </summary>
      private void mMonthlyControls_TextChanged(object sender, EventArgs e)
      {
         CheckAndSetEnabledMode(MONTHLY_INDEX);
      }
   }
}
