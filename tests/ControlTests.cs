/*
 * Checks the drawing controls, resource lookups and localization helpers. Controls are rendered
 * into bitmaps and their pixels counted; lookups are compared with the current culture, with files
 * created in a temporary folder, or with a message catalog built in the test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using VpxClientCommon;
using VpxClientCommon.Localization;
using ImageAnimator = VpxClientCommon.ImageAnimator;
using Xunit;

namespace Tests
{
   public class ControlTests
   {
      /// <summary>The pixels of the control drawn in the color, or with except set, in any other color.</summary>
      private static int CountPixels(Control control, Color color, bool except = false)
      {
         // DrawToBitmap renders the control at its current size. Colors are compared by ARGB value
         // because Color equality also compares names, and except inverts the match so
         // non-matching pixels are counted.
         using (Bitmap bmp = new Bitmap(control.Width, control.Height)) {
            control.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            int n = 0;
            for (int x = 0; x < bmp.Width; x++) {
               for (int y = 0; y < bmp.Height; y++) {
                  if ((bmp.GetPixel(x, y).ToArgb() == color.ToArgb()) != except) {
                     n++;
                  }
               }
            }
            return n;
         }
      }

      [Fact]
      public void AlarmCounterShowsTheRedAndYellowCounts()
      {
         using (AlarmCounter counter = new AlarmCounter()) {
            counter.UpdateValues(0, 0);
            // With both counts zero, the counter draws only its background.
            Assert.Equal(0, CountPixels(counter, counter.BackColor, true));

            counter.UpdateValues(3, 1);
            Assert.Equal(3, counter.NumRed);
            Assert.Equal(1, counter.NumYellow);
            int both = CountPixels(counter, counter.BackColor, true);

            counter.UpdateValues(0, 1);
            int one = CountPixels(counter, counter.BackColor, true);
            // A single yellow count draws some pixels but fewer than three red and one yellow
            // together.
            Assert.InRange(one, 1, both - 1);
         }
      }

      [Fact]
      public void ImageAnimatorStepsThroughTheFramesOfAStrip()
      {
         Color[] colors = { Color.Red, Color.Lime, Color.Blue };
         // A 48×16 strip holding three 16×16 frames, red, lime and blue from left to right.
         Bitmap strip = new Bitmap(48, 16);
         using (Graphics g = Graphics.FromImage(strip)) {
            for (int i = 0; i < colors.Length; i++) {
               using (Brush b = new SolidBrush(colors[i])) {
                  g.FillRectangle(b, i * 16, 0, 16, 16);
               }
            }
         }
         using (Form form = new Form())
         using (ImageAnimator animator = new ImageAnimator { Image = strip, NumFrames = 3, FrameWidth = 16, TimerInterval = 20 }) {
            form.Controls.Add(animator);
            form.Show();
            // Before Start the animator does not draw the red first frame.
            Assert.Equal(0, CountPixels(animator, Color.Red));

            animator.Start();
            HashSet<int> seen = new HashSet<int>();
            DateTime end = DateTime.Now.AddSeconds(5);
            // Loops for up to five seconds; DoEvents lets the timer tick and repaint, and Sleep
            // keeps the loop from spinning.
            while (seen.Count < 3 && DateTime.Now < end) {
               Application.DoEvents();
               Thread.Sleep(5);
               foreach (Color c in colors) {
                  // 256 is 16×16, so a frame counts as seen only when the whole control shows that
                  // single color.
                  if (CountPixels(animator, c) == 256) {
                     seen.Add(c.ToArgb());
                  }
               }
            }
            animator.Stop();
            Assert.Equal(3, seen.Count);
         }
      }

      [Fact]
      public void ResourceLooksUpImagesIconsAndStrings()
      {
         Image datastore = Resource.GetImage("icons/datastore");
         Assert.Equal(new Size(16, 16), datastore.Size);
         // The wait image is a horizontal strip seven 16-pixel frames wide.
         Assert.Equal(7 * 16, Resource.GetImage("misc/wait2").Width);
         Icon icon = Resource.GetIcon("inventory/VirtualMachine");
         Assert.Equal(16, icon.Width);
         Assert.Equal("Clear Filter", VpxClientCommonStrings.VpxClientCommon_FilterControl_ClearFilter);
         Assert.Equal("{0} MB", Resource.GetStringDepricated("VpxClientCommon.Util.MBFormat"));
      }

      [Fact]
      public void I18NForwardsToTheClientLocalization()
      {
         // Day names come from the current thread's culture.
         Assert.Equal(Thread.CurrentThread.CurrentCulture.DateTimeFormat.GetDayName(DayOfWeek.Monday),
                      I18N.GetDayName(DayOfWeek.Monday));
         string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "vpxtests-" + Guid.NewGuid().ToString("N"));
         System.IO.Directory.CreateDirectory(dir);
         string file = System.IO.Path.Combine(dir, "index.html");
         System.IO.File.WriteAllText(file, "<html/>");
         // Both sides go through GetFullPath so differing separators or relative forms do not fail
         // the comparison.
         Assert.Equal(System.IO.Path.GetFullPath(file), System.IO.Path.GetFullPath(I18N.FindLocalizedFilePath("index.html", dir)));
      }

      [Fact]
      public void I18NFlattensServerMessagesThroughTheCatalog()
      {
         var catalog = new VirtualInfrastructure.CatalogManager2();
         // {$1} in the catalog text is replaced by the message's first argument.
         catalog.Add("vm.locked", "The file {$1} is locked");
         var vmMessages = new Vmomi.Vm.MessageArray();
         var args = new Vmomi.AnyArray();
         args.Append("disk.vmdk");
         vmMessages.Append(new Vmomi.Vm.Message { Id = "vm.locked", Text = "File locked", Argument = args });
         vmMessages.Append(new Vmomi.Vm.Message { Id = "vm.unknown", Text = "Plain text" });

         string[] texts = I18N.FlattenLocalizableMessageArray(I18N.VMMessageToLocalizableMessage(vmMessages), catalog);
         // A message whose id is in the catalog takes the catalog text; one whose id is not keeps
         // its own Text.
         Assert.Equal(new[] { "The file disk.vmdk is locked", "Plain text" }, texts);
      }
   }
}
