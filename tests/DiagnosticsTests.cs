/*
 * These tests drive the static DiagnosticUtils log and its message boxes and read the results back
 * from the log files beside Diagnostics.dll. Log files are shared by every test and keep growing,
 * so each test tags its messages with a fresh marker and checks only the lines that carry it.
 * Modal.Answer runs the call that opens a dialog, then answers or closes that dialog from a timer.
 * Tests that turn the GUI off must have it turned back on afterwards, because the flag is static
 * and the next test expects dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Diagnostics;
using Xunit;

namespace Tests
{
  public class DiagnosticsTests : IDisposable
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own marker and sees only
    /// its own lines in the shared logs.
    /// </summary>
    readonly string _marker = Guid.NewGuid().ToString("N");

    public void Dispose()
    {
      // The flag is static, so the GUI is turned back on here; otherwise a test that turned it off
      // would silence the dialogs of the tests after it.
      DiagnosticUtils.IsGuiDisabled = false;
    }

    string[] MarkedLines()
    {
      // Lines from every Log_*.txt file are gathered, so the marker is the only way to tell this
      // test's lines apart.
      return Modal.LogLines().Where(line => line.Contains(_marker)).ToArray();
    }

    [Fact]
    public void EachLevelIsLoggedBesideTheAssemblyAndDebugIsDropped()
    {
      DiagnosticUtils.LogInfo("x {0} {1}", 1, _marker);
      DiagnosticUtils.LogWarning("warning {0}", _marker);
      DiagnosticUtils.LogError("error {0}", _marker);
      DiagnosticUtils.LogFatal("fatal {0}", _marker);
      DiagnosticUtils.LogMessage(LogLevel.Debug, "debug {0}", _marker);
      // The exception message holds braces with no format arguments; the assertions below show it
      // is written as plain text and not used as a format string.
      DiagnosticUtils.LogException(new InvalidOperationException("broken {" + _marker + "}"), "while {0}", "testing");

      string[] lines = MarkedLines();
      // An entry looks like "dd-dd-dddd dd:dd:dd [Level]: <message>", with the message closed by
      // ">" on the same line.
      Assert.Matches(new Regex(@"^\d\d-\d\d-\d{4} \d\d:\d\d:\d\d \[Info\]: <x 1 " + _marker + ">$"), lines[0]);
      Assert.EndsWith("[Warning]: <warning " + _marker + ">", lines[1]);
      Assert.EndsWith("[Error]: <error " + _marker + ">", lines[2]);
      Assert.EndsWith("[Fatal]: <fatal " + _marker + ">", lines[3]);
      // The exception entry puts its header "while testing" on one line and the exception text on
      // the next; only the exception line carries the marker.
      Assert.StartsWith("System.InvalidOperationException: broken {" + _marker + "}", lines[4]);
      // The total is five: four levels plus the exception line. The Debug message and the
      // marker-free "while testing" header are not counted.
      Assert.Equal(5, lines.Length);
      Assert.Contains(Modal.LogLines(), line => line.EndsWith("[Error]: <while testing"));
    }

    [Fact]
    public void AnOversizedLogIsRotatedAndOldLogsBeyondTheCountAreDeleted()
    {
      Directory.CreateDirectory(Modal.LogFolder);
      // Rotation files left over from earlier runs are deleted first, so the exact file list at
      // the end holds only files made here.
      foreach (string old in Directory.GetFiles(Modal.LogFolder, "Rotation_*.txt"))
      {
        File.Delete(old);
      }

      // The writer keeps at most 2 files. The timestamp has seven fraction digits, so rotations
      // within one second still get different names.
      using (LogWriter writer = new LogWriter("Rotation_{0}.txt", "HHmmss_fffffff", 2))
      {
        writer.WriteMessage(LogLevel.Info, "first");
        string first = writer.FilePath;
        // A 10-byte limit is already exceeded by the first entry, so the next write rotates before
        // it writes "second".
        writer.MaxLogSize = 10;
        writer.WriteMessage(LogLevel.Info, "second");

        Assert.NotEqual(first, writer.FilePath);
        // The old file's second line notes the rotation and gives the size limit as the reason.
        Assert.EndsWith("(原因: '大小超过 10 个字节           ').                 >", Modal.ReadShared(first)[1]);
        string[] rotated = Modal.ReadShared(writer.FilePath);
        // A new file starts with a line that marks the finished rotation, followed by the message
        // that caused it.
        Assert.EndsWith("<记录旋转完成.               >", rotated[0]);
        Assert.EndsWith("<second>", rotated[1]);

        string second = writer.FilePath;
        // RotateLogs returns true when the rotation succeeds, and the reason given here is written
        // into the file being closed.
        Assert.True(writer.RotateLogs("on demand"));

        Assert.EndsWith("(原因: 'on demand').                 >", Modal.ReadShared(second)[2]);
        // This is the third file and the limit is 2, so the oldest file is deleted.
        Assert.False(File.Exists(first));
        Assert.Equal(new[] { second, writer.FilePath }.OrderBy(f => f), Directory.GetFiles(Modal.LogFolder, "Rotation_*.txt").OrderBy(f => f));
      }
    }

    [Fact]
    public void WithTheGuiDisabledALogFileThatCannotBeMadeIsGivenUpAndLaterWritesGoOn()
    {
      DiagnosticUtils.IsGuiDisabled = true;
      DiagnosticUtils.LogInfo("open");
      // The log folder is moved aside and a plain file is put at its path, so no log folder can be
      // made there.
      string aside = Modal.LogFolder + "_aside";
      Directory.Move(Modal.LogFolder, aside);
      File.WriteAllText(Modal.LogFolder, "");
      try
      {
        // With the GUI off, rotation into the blocked folder must not throw and must not open a
        // dialog.
        DiagnosticUtils.RotateLogs("no folder");
      }
      finally
      {
        // The real folder is restored even if rotation throws, so later tests and the next write
        // find it.
        File.Delete(Modal.LogFolder);
        Directory.Move(aside, Modal.LogFolder);
      }

      DiagnosticUtils.LogInfo("again {0}", _marker);
      // One marked line shows that logging goes on after the failed rotation; the earlier "open"
      // line has no marker.
      Assert.Single(MarkedLines());
    }

    [Fact]
    public void AMessageBoxShowsTheTextWithTheLevelAsCaptionAndIconAndLogsIt()
    {
      // No answers are given, so the box is closed as soon as it is seen. Single checks that
      // exactly one modal window opened.
      Form box = Modal.Answer(() => DiagnosticUtils.ShowInfoBox("info {0}", _marker)).Single();

      Assert.Equal("Info", box.Text);
      Assert.Equal("info " + _marker, Modal.BoxText(box));
      Assert.Equal("Information", Modal.BoxAlert(box));
      Assert.EndsWith("[Info]: <info " + _marker + ">", MarkedLines().Single());
    }

    [Fact]
    public void AWarningBoxWithoutArgumentsShowsBracesAsTheyAreAndMayStayOutOfTheLog()
    {
      // Passing false keeps the message out of the log. With no format arguments, the braces are
      // shown as they are.
      Form box = Modal.Answer(() => DiagnosticUtils.ShowWarningBox(false, "{" + _marker + "}")).Single();

      Assert.Equal("Warning", box.Text);
      Assert.Equal("{" + _marker + "}", Modal.BoxText(box));
      Assert.Equal("Warning", Modal.BoxAlert(box));
      Assert.Empty(MarkedLines());
    }

    [Fact]
    public void TheExceptionDialogShowsAndLogsTheExceptionUntilContinueIsPicked()
    {
      Exception exception = new InvalidOperationException("{" + _marker + "}");
      string shown = null;
      // Reading the text and clicking Continue happen inside the dialog's own modal loop, before
      // the call returns.
      Form dialog = Modal.Answer(() => DiagnosticUtils.ShowExceptionBox(exception, "failed"), form =>
      {
        shown = form.Controls[0].Text;
        form.Menu.MenuItems.Cast<MenuItem>().Single(item => item.Text == "Продолжить").PerformClick();
      }).Single();

      Assert.IsType<DiagnosticsForm>(dialog);
      Assert.Equal("Исключение", dialog.Text);
      // Continue hides the dialog, so Modal.Answer does not close it a second time.
      Assert.False(dialog.Visible);
      // The dialog text is the message, a blank line, and then the exception's full ToString.
      Assert.Equal("failed\n\n" + exception, shown);
      Assert.Contains(Modal.LogLines(), line => line.EndsWith("[Error]: <failed"));
      Assert.Single(MarkedLines());
    }

    [Fact]
    public void WithTheGuiDisabledTheExceptionIsOnlyLoggedAndNothingIsConfirmed()
    {
      DiagnosticUtils.IsGuiDisabled = true;
      bool answer = true;

      List<Form> shown = Modal.Answer(() =>
      {
        DiagnosticUtils.ShowExceptionBox(new InvalidOperationException("{" + _marker + "}"), "quiet", false);
        answer = DiagnosticUtils.ShowConfirmationBox("sure " + _marker + "?");
      });

      // With the GUI off, neither call opens a window, so the timer never finds a modal form.
      Assert.Empty(shown);
      Assert.False(answer);
      string[] lines = MarkedLines();
      // The marked line is exactly the exception text followed by ">", which closes the entry.
      Assert.Equal("System.InvalidOperationException: {" + _marker + "}>", lines[0]);
      Assert.EndsWith("[Warning]: <ShowConfirmationBox() - can't show confirmation dialog, because GUI is disabled. Dialog message is 'sure " + _marker + "?'>", lines[1]);
      Assert.Equal(2, lines.Length);
    }

    [Fact]
    public void TheConfirmationBoxAnswersTrueForYesOnly()
    {
      Func<string, bool> confirm = button =>
      {
        bool answer = false;
        // The timer finds the Yes/No box and clicks the named button, which ends the modal loop
        // with that answer.
        Modal.Answer(() => answer = DiagnosticUtils.ShowConfirmationBox("sure?"),
            form => form.Controls.Cast<Control>().OfType<Button>().Single(b => b.Text == button).PerformClick());
        return answer;
      };

      Assert.True(confirm("Yes"));
      Assert.False(confirm("No"));
    }
  }
}
