// The start: `Example <job> [args]` opens the job's form or control, or prints what the call
// returned.
using System;
using System.Drawing;
using System.Windows.Forms;
using VpxClientCommon;
using VpxClientCommon.Localization;
using ImageAnimator = VpxClientCommon.ImageAnimator;

namespace Example
{
   internal static class Program
   {
      private const string Usage = "Example <job> [args]\n" +
         "  alarms RED YELLOW   the alarm counter with those counts\n" +
         "  animate             the busy throbber\n";

      [STAThread]
      private static int Main(string[] args)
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
            default:
               Console.Error.Write(Usage);
               return 2;
         }
      }

      private static void Show(string title, Control control)
      {
         Form form = new Form { Text = title, ClientSize = new Size(240, 120) };
         form.Controls.Add(control);
         Application.Run(form);
      }
   }
}
