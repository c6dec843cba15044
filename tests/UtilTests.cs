/*
 * Tests of standalone helpers: zip round trips and failures, registry-backed preferences and saved
 * responses, HTML templates, CSV output, loader notifications, performance groups and a
 * name-to-image map. File tests work in fresh directories from NewDir, so runs never share paths.
 * Registry tests use GUID-suffixed value names so leftovers from earlier runs cannot match. The
 * one shared client setting, CmdTimeout, is read first and written back at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using VirtualInfrastructure.Utils;
using VpxClientCommon;
using VpxClientCommon.Interfaces;
using VpxClientCommon.Util;
using Xunit;

namespace Tests
{
   public class UtilTests
   {
      /// <summary>
      /// A new, empty directory under the temp folder, unique by GUID. Nothing here deletes it.
      /// </summary>
      private static string NewDir()
      {
         string dir = Path.Combine(Path.GetTempPath(), "vpxtests-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(dir);
         return dir;
      }

      [Fact]
      public void ZipHelperZipsAFolderAndUnzipsItBack()
      {
         string src = NewDir();
         Directory.CreateDirectory(Path.Combine(src, "logs"));
         File.WriteAllText(Path.Combine(src, "summary.txt"), "summary");
         File.WriteAllText(Path.Combine(src, "logs", "a.log"), "line 1\nline 2");
         string zip = Path.Combine(NewDir(), "bundle.zip");

         // The archive is written outside the source folder. The nested logs/a.log must come back
         // at the same relative path with its contents intact.
         ZipHelper.CreateZip(zip, src);
         string dst = NewDir();
         ZipHelper.Unzip(zip, dst);

         Assert.Equal("summary", File.ReadAllText(Path.Combine(dst, "summary.txt")));
         Assert.Equal("line 1\nline 2", File.ReadAllText(Path.Combine(dst, "logs", "a.log")));
      }

      [Fact]
      public void ZipHelperReportsAMissingFolderOrArchive()
      {
         // The folder is never created, and neither is its ".zip" sibling, so both directions must
         // throw.
         string missing = Path.Combine(NewDir(), "missing");
         Assert.ThrowsAny<Exception>(() => ZipHelper.CreateZip(Path.Combine(NewDir(), "x.zip"), missing));
         Assert.ThrowsAny<Exception>(() => ZipHelper.Unzip(missing + ".zip", NewDir()));
      }

      [Fact]
      public void RegKeySavesPreferencesAndReadsThemBack()
      {
         string name = "test-" + Guid.NewGuid().ToString("N");
         RegKey.SavePreferencesProp(name, "on");
         string read = null;
         RegKey.GetPreferencesProp(name, ref read);
         Assert.Equal("on", read);

         RegKey.SaveUIIntProp(name, 42);
         Assert.Equal(42, RegKey.GetUIIntProp(name));
         // Saving null clears the integer, which then reads back as null.
         RegKey.SaveUIIntProp(name, null);
         Assert.Null(RegKey.GetUIIntProp(name));
         RegKey.RemoveUIProp(name);
         // ui starts non-null, so the null assertion proves GetUIProp overwrote it after
         // RemoveUIProp.
         string ui = string.Empty;
         RegKey.GetUIProp(name, ref ui);
         Assert.Null(ui);

         int? timeout = RegKey.ClientKeys.CmdTimeout;
         RegKey.ClientKeys.CmdTimeout = 90;
         Assert.Equal(90, RegKey.ClientKeys.CmdTimeout);
         RegKey.ClientKeys.CmdTimeout = timeout;
      }

      [Fact]
      public void RegKeyRemovesASavedDialogResponse()
      {
         // Values are stored under the client's saved-responses key, the same place dialog answers
         // are kept.
         string key = RegKey.ClientKeys.PREFERENCES_UI_SAVEDRESPONSES;
         string name = "hint-" + Guid.NewGuid().ToString("N");
         RegKey.SaveProp(key, name, "Yes");
         object read = null;
         RegKey.GetProp(key, name, ref read);
         Assert.Equal("Yes", read);

         RegKey.RemoveProp(key, name);
         // read still holds "Yes" here, so the null result shows that GetProp reset it after
         // removal.
         RegKey.GetProp(key, name, ref read);
         Assert.Null(read);
      }

      [Fact]
      public void HtmlTemplateFillsValuesAndRepeatedGroups()
      {
         // <%=X%> inserts a value. <%{G%>…<%}G%> repeats once per AddGroup, with Count numbering
         // from 1 and outer values visible inside. <%?{X%> shows its body only when X has a value,
         // and <%!{X%> only when X has none. Values are HTML-escaped, and a newline becomes
         // "<br/>" followed by the newline.
         HtmlTemplate t = new HtmlTemplate(Logger.Unknown,
            "<h1><%=Title%></h1><%{Row%><li><%=Count%>. <%=Name%> of <%=Title%></li><%}Row%>" +
            "<%?{Note%><p><%=Note%></p><%?}Note%><%!{Empty%>none<%!}Empty%>");
         t.AddValue("Title", "A & B");
         t.AddGroup("Row")["Name"] = "one";
         t.AddGroup("Row")["Name"] = "two\nlines";

         Assert.Equal("<h1>A &amp; B</h1><li>1. one of A &amp; B</li><li>2. two<br/>\nlines of A &amp; B</li>none",
                      t.ToString());

         // Once Note and Empty are set, the note paragraph appears with "<b>" escaped, and "none"
         // is no longer rendered.
         t.AddValue("Note", "<b>");
         t.AddValue("Empty", "x");
         Assert.EndsWith("<p>&lt;b&gt;</p>", t.ToString());
      }

      [Fact]
      public void HtmlTemplateMarksAMissingValue()
      {
         HtmlTemplate t = new HtmlTemplate(Logger.Unknown, "<%=Nothing%>");
         Assert.Equal("*** Not Found: Nothing ***", t.ToString());
      }

      [Fact]
      public void CsvFileWritesRowsQuotingWhatNeedsIt()
      {
         string path = Path.Combine(NewDir(), "list.csv");
         // Three columns per row: the header row is NAME, STATE, NOTE, and the six values after it
         // fill two rows.
         CsvFile csv = new CsvFile(path, 3);
         csv.AddSequentialHeader("NAME");
         csv.Add("STATE");
         csv.Add("NOTE", 10);
         csv.Add("vm1");
         csv.Add("on");
         csv.Add("a, \"b\"\r\nc");
         csv.Add("\"db\"");
         csv.Add("off");
         csv.Add("");
         csv.SaveFile();

         // "a, \"b\"\r\nc" turns each of CR and LF into a space, doubles the quotes and wraps the
         // field in quotes. "\"db\"" is quoted with doubled quotes, the empty value stays empty,
         // and every row ends in CRLF.
         Assert.Equal("NAME,STATE,NOTE\r\nvm1,on,\"a, \"\"b\"\"  c\"\r\n\"\"\"db\"\"\",off,\r\n", File.ReadAllText(path));
      }

      private class Loader : BaseLoader
      {
         /// <summary>
         /// Exposes the protected notifier so the test can feed it statuses directly.
         /// </summary>
         public void Report(LoaderStatus? status) { OnStatusChangedOrDataUpdated(status); }
      }

      [Fact]
      public void BaseLoaderTellsItsListenersOfStatusChanges()
      {
         Loader loader = new Loader();
         var changes = new System.Collections.Generic.List<LoaderStatus>();
         int updates = 0;
         loader.LoaderStatusChanged += (sender, e) => changes.Add(e.NewStatus);
         loader.DataUpdated += (sender, e) => updates++;

         // Only two of the five reports change the status: a repeated Loading or UpToDate does
         // not, and null leaves UpToDate in place. DataUpdated fires three times.
         loader.Report(LoaderStatus.Loading);
         loader.Report(LoaderStatus.Loading);
         loader.Report(LoaderStatus.UpToDate);
         loader.Report(null);
         loader.Report(LoaderStatus.UpToDate);

         Assert.Equal(new[] { LoaderStatus.Loading, LoaderStatus.UpToDate }, changes.ToArray());
         Assert.Equal(3, updates);
         Assert.Equal(LoaderStatus.UpToDate, loader.LoaderStatus);
      }

      [Fact]
      public void PerfGroupGroupsSeriesThatShareTheirSampleTimes()
      {
         var times = new Vmomi.PerformanceManager.SampleInfoArray();
         times.Append(new Vmomi.PerformanceManager.SampleInfo { Timestamp = DateTime.Today, Interval = 20 });
         var cpu = new Vmomi.PerformanceManager.IntSeries();
         var mem = new Vmomi.PerformanceManager.IntSeries();
         // The constructor names the group and its first series, and fixes the sample times. Add
         // appends a second series over those same times, with its own label and units.
         PerfGroup group = new PerfGroup("host", "%", "Percent", "cpu", cpu, times);
         group.Add(mem, "mem", "KB", "Kilobytes");

         Assert.Equal("host", group.GroupName);
         Assert.Same(times, group.Times);
         Assert.Equal(2, group.GetAllLines().Count);
         Assert.Same(mem, group[1].Series);
         Assert.Equal("KB", group[1].Unit);
         // A group can also start with no series and only its name and units.
         Assert.Equal("grouped", new PerfGroup("grouped", "%", "Percent").GroupName);
      }

      [Fact]
      public void String2ImageMapsNamesToImages()
      {
         String2Image map = new String2Image();
         Image image = new Bitmap(4, 4);
         map["disk"] = image;
         Assert.Same(image, map["disk"]);
         Assert.True(map.Contains("disk"));
         // Reading a missing name gives null, but removing one throws.
         Assert.Null(map["other"]);
         map.Remove("disk");
         Assert.False(map.Contains("disk"));
         Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => map.Remove("disk"));
      }
   }
}
