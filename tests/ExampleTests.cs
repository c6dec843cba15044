/*
 * Runs the built example program under mono with bad arguments. It checks that the program exits
 * with code 2, prints the expected line on standard error and shows no exception.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
   /// <summary>The example program run as a user runs it.</summary>
   public class ExampleTests
   {
      [Theory]
      [InlineData("datastores nosuch", "no inventory object named \"nosuch\"")]
      [InlineData("alarms x 1", "Example <job>")]
      [InlineData("alarms 3", "Example <job>")]
      public void ItsOwnMistakesPrintALineAndExit2(string args, string line)
      {
         string exe = Path.Combine(Sample.ExampleDir, "bin", "Release", "net48", "Example.exe");
         ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false, RedirectStandardError = true };
         using (Process example = Process.Start(start)) {
            // Standard error is read to the end before WaitForExit, so a full pipe cannot leave
            // the child blocked while the test waits for it.
            string error = example.StandardError.ReadToEnd();
            example.WaitForExit();
            Assert.Equal(2, example.ExitCode);
            Assert.Contains(line, error);
            Assert.DoesNotContain("Exception", error);
         }
      }
   }
}
