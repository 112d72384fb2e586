/*
 * These tests run ReadabilityKeeper with short shell scripts as the app and the background script,
 * and check the screen rotation before, during and after the run. The rotation is checked in both
 * SystemSettings and the registry's GDI rotation key. The app script signals through marker files
 * in a temporary folder: it creates "started" and waits until "done" exists, so each test can
 * check state while the app is still running. Native device calls are checked through the lines
 * they write to stderr, captured either by redirecting file descriptor 2 or by reading a separate
 * process's output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using KeepScreenReadable;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using Xunit;
using Native = Zalrorex.Native.Native;

namespace Tests
{
  public class KeepScreenReadableTests : IDisposable
  {
    const string RotationKey = @"HKEY_LOCAL_MACHINE\System\GDI\ROTATION";

    readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public KeepScreenReadableTests()
    {
      Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
      // Orientation is static, so it is set back to Angle0 for the next test.
      SystemSettings.ScreenOrientation = ScreenOrientation.Angle0;
      Directory.Delete(_folder, true);
    }

    string InFolder(string name)
    {
      return Path.Combine(_folder, name);
    }

    /// <summary>
    /// An executable shell script in the test's folder
    /// </summary>
    string Script(string name, string body)
    {
      File.WriteAllText(InFolder(name), "#!/bin/sh\n" + body + "\n");
      // The script is written and then chmod is run and waited for, so the file is executable
      // before anything starts it.
      Process.Start("chmod", "+x " + InFolder(name)).WaitForExit();
      return InFolder(name);
    }

    [DllImport("libc")]
    static extern int dup(int fd);

    [DllImport("libc")]
    static extern int dup2(int fd, int toFd);

    [DllImport("libc")]
    static extern int close(int fd);

    /// <summary>
    /// The lines that the device writes to stderr while device runs
    /// </summary>
    string[] DeviceLines(Action device)
    {
      // Keeps a copy of stderr so it can be put back after the device calls.
      int stderr = dup(2);
      using (FileStream file = File.Create(InFolder("device.err")))
      {
        // Points descriptor 2 at the file, so native writes to stderr end up there.
        dup2(file.SafeFileHandle.DangerousGetHandle().ToInt32(), 2);
        try
        {
          device();
        }
        finally
        {
          // Restores stderr and closes the saved copy, even if the device action throws.
          dup2(stderr, 2);
          close(stderr);
        }
      }

      return File.ReadAllLines(InFolder("device.err"));
    }

    static void WaitFor(Func<bool> condition)
    {
      // Polls up to 100 times, 100 ms apart (about 10 seconds). The final assertion fails the test
      // if the condition never came true.
      for (int i = 0; i < 100 && !condition(); i++)
      {
        Thread.Sleep(100);
      }

      Assert.True(condition());
    }

    /// <summary>
    /// Runs ReadabilityKeeper.Start with an app that waits for whileRunning to be done
    /// </summary>
    void Keep(int rotation, string scriptPath, Action whileRunning)
    {
      // The app creates "started" and then loops until "done" exists, so the test decides when the
      // app ends.
      string app = Script("app.sh", string.Format("touch '{0}'; while [ ! -e '{1}' ]; do sleep 0.1; done",
          InFolder("started"), InFolder("done")));
      // Start returns only after the app exits, so it runs on its own thread while the test checks
      // state.
      Thread keeper = new Thread(() => ReadabilityKeeper.Start(app, false, rotation, scriptPath));
      keeper.Start();
      try
      {
        WaitFor(() => File.Exists(InFolder("started")));
        whileRunning();
      }
      finally
      {
        // Creating "done" in finally lets the app end even if a check fails. Join then waits until
        // the rotation has been put back.
        File.WriteAllText(InFolder("done"), "");
        keeper.Join();
      }
    }

    [Fact]
    public void TheScreenIsRotatedWhileTheAppRunsAndTurnedBackAfter()
    {
      // Starting from 180 shows that the original angle is restored after the app ends, and not
      // reset to zero.
      SystemSettings.ScreenOrientation = ScreenOrientation.Angle180;

      Keep(90, null, () =>
      {
        Assert.Equal(ScreenOrientation.Angle90, SystemSettings.ScreenOrientation);
        Assert.Equal(90, Registry.GetValue(RotationKey, "Angle", null));
      });

      Assert.Equal(ScreenOrientation.Angle180, SystemSettings.ScreenOrientation);
      Assert.Equal(180, Registry.GetValue(RotationKey, "Angle", null));
    }

    [Fact]
    public void AnyOtherAngleBecomesZero()
    {
      SystemSettings.ScreenOrientation = ScreenOrientation.Angle270;

      // 45 is not one of 0, 90, 180 or 270, so the angle becomes 0 while the app runs, and 270
      // comes back afterwards.
      Keep(45, null, () => Assert.Equal(0, Registry.GetValue(RotationKey, "Angle", null)));

      Assert.Equal(270, Registry.GetValue(RotationKey, "Angle", null));
    }

    [Fact]
    public void TheBackgroundScriptRunsBesideTheAppAndStopsWithIt()
    {
      string output = InFolder("script.out");
      string script = Script("script.sh", string.Format("while true; do echo line >> '{0}'; sleep 0.1; done", output));

      Keep(0, script, () => WaitFor(() => File.Exists(output)));

      // The output length stays the same over 500 ms after the app ends, which shows the script
      // was stopped along with it.
      long length = new FileInfo(output).Length;
      Thread.Sleep(500);
      Assert.Equal(length, new FileInfo(output).Length);
    }

    [Fact]
    public void AMissingAppIsLoggedAndTheRotationIsPutBack()
    {
      SystemSettings.ScreenOrientation = ScreenOrientation.Angle90;

      // The call is synchronous here, because with no app there is nothing to wait for.
      ReadabilityKeeper.Start(InFolder("missing.sh"), false, 180, null);

      Assert.Contains(Modal.LogLines(), line => line.EndsWith("[Error]: <应用程序未找到: '" + InFolder("missing.sh") + "'                 >"));
      Assert.Equal(ScreenOrientation.Angle90, SystemSettings.ScreenOrientation);
      Assert.Equal(90, Registry.GetValue(RotationKey, "Angle", null));
    }

    [Fact]
    public void TheProgramHoldsTheBacklightAndResetsTheIdleTimerWhileTheAppRuns()
    {
      string app = Script("app.sh", "sleep 1");
      // The program runs in its own mono process with KEEP_BACKLIGHT set to true, and its stderr
      // is redirected.
      string program = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ReadabilityKeeper).Assembly.CodeBase).LocalPath), "KeepScreenReadable.exe");
      ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("'{0}' '{1}' true", program, app))
      {
        UseShellExecute = false,
        RedirectStandardError = true
      };

      string[] device;
      using (Process process = Process.Start(start))
      {
        // Stderr is read to the end before WaitForExit, so a full pipe cannot block the child
        // while the test waits for it.
        device = process.StandardError.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
      }

      // The backlight is held first and returns handle 1. The idle timer is reset while the app
      // runs, and the same handle is released last.
      Assert.Equal("SetPowerRequirement(BKL1:, D0, 1, NULL, 0) = 1", device.First());
      Assert.Equal("SystemIdleTimerReset()", device[1]);
      Assert.Equal("ReleasePowerRequirement(1)", device.Last());
    }

    [Fact]
    public void TheDevicePowerCallsReachTheDevice()
    {
      Native.DevicePowerState state = Native.DevicePowerState.Unspecified;

      string[] device = DeviceLines(() =>
      {
        Assert.True(Native.SetBackLight(true));
        Assert.True(Native.SetBackLight(false));
      });
      // The handle is the last word of the hold line, the value after "=", and the release on the
      // next line must use the same handle.
      string held = device[0].Substring(device[0].LastIndexOf(' ') + 1);
      Assert.Equal("ReleasePowerRequirement(" + held + ")", device[1]);
      Assert.Equal(0, Native.GetDevicePower("BKL1:", Native.POWER_NAME, ref state));
      Assert.Equal(Native.DevicePowerState.D4, state);
      Assert.True(Native.ReleaseBackLight());
      Assert.True(Native.KeepPower(true));
      Assert.Equal(0, Native.SetDevicePower("BKL1:", Native.POWER_NAME, Native.DevicePowerState.D2));
      Assert.Equal(0, Native.DevicePowerNotify("BKL1:", Native.DevicePowerState.D1, Native.POWER_NAME));
      // After D2 is set, a notify asking for D1 leaves the reported state at D2.
      Assert.Equal(0, Native.GetDevicePower("BKL1:", Native.POWER_NAME, ref state));
      Assert.Equal(Native.DevicePowerState.D2, state);
      // These calls only need to return without throwing.
      Native.SystemIdleTimerReset();
      Native.Reboot();
      Native.PowerOff();
    }
  }
}
