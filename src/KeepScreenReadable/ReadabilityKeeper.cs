using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Threading;
using Microsoft.Win32;
using System.Diagnostics;
using System.IO;
using Timer = System.Threading.Timer;
using ScreenOrientation = Microsoft.WindowsCE.Forms.ScreenOrientation;

namespace KeepScreenReadable
{
  /// <summary>
  /// Утилита, которая не даёт заснуть дисплею во время работы программы
  /// </summary>
  public static class ReadabilityKeeper
  {
    #region Static members

    /// <summary>
    /// Запустить программу
    /// </summary>
    /// <param name="appPath">Путь к запускаемой программе</param>
    /// <param name="keepBacklight">Не выключать подсветку во время работы программы</param>
    /// <param name="rotation">Желаемый поворот экрана</param>
    /// <param name="scriptPath">Путь к сценарию, запускающему фоновые задачи</param>
    public static void Start(string appPath, bool keepBacklight, int rotation, string scriptPath)
    {
      // сохраняем текущую экранную ориентацию
      _originalOrientation = GetScreenRotation();

      // устанавливаем запрошенную ориентацию
      RotateScreen(rotation);

      Process backgroundTaskProcess = null;

      // A missing or empty script path is skipped quietly; only a failure to start is logged.
      if (!string.IsNullOrEmpty(scriptPath) && File.Exists(scriptPath))
      {
        try
        {
          ProcessStartInfo psi = new ProcessStartInfo(scriptPath, "")
          {
            UseShellExecute = true
          };


          backgroundTaskProcess = Process.Start(psi);
        }
        catch (Exception exception)
        {
          Diagnostics.DiagnosticUtils.LogException(exception);
        }
      }

      if (keepBacklight)
      {
        // запрещаем выключать подсветку
        Zalrorex.Native.Native.SetBackLight(true);

        // так как выше установленное запрещение действует только в течение 1 минуты, запускаем
        // периодическое обновление таймера, чтобы сохранить подсветку всегда
        _backlightResetTimer = new Timer(BacklightUpdateCallback, null, 0, 20000);
      }

      // проверить файл существует ли
      if (File.Exists(appPath))
      {
        try
        {
          ProcessStartInfo psi = new ProcessStartInfo(appPath, "");
          Process appProcess = Process.Start(psi);
          // Blocks the calling thread until the application exits; the screen is restored only
          // after that.
          appProcess.WaitForExit();
        }
        catch (Exception exception)
        {
          Diagnostics.DiagnosticUtils.LogException(exception);
        }
      }
      else
      {
        Diagnostics.DiagnosticUtils.LogError("应用程序未找到: '{0}'                 ", appPath);
      }

      // The script is stopped when the application has exited, failed to start or was not found.
      if (backgroundTaskProcess != null && !backgroundTaskProcess.HasExited)
      {
        backgroundTaskProcess.Kill();
      }

      // возвращаем на место первоначальный экранный поворот
      RotateScreen(_originalOrientation);

      // восстанавливаем возможность выключения подсветки
      if (_backlightResetTimer != null)
      {
        _backlightResetTimer.Dispose();
        _backlightResetTimer = null;

        // The release happens only when the timer was created, which matches the one case where a
        // backlight request was made.
        Zalrorex.Native.Native.ReleaseBackLight();
      }
    }

    /// <summary>
    /// Callback срабатывающий периодически для того, чтобы сохранить подсветку всегда
    /// </summary>
    /// <param name="state"></param>
    private static void BacklightUpdateCallback(object state)
    {
      Zalrorex.Native.Native.SystemIdleTimerReset();
    }

    /// <summary>
    /// Получить текущий поворот экрана
    /// </summary>
    /// <returns></returns>
    private static ScreenOrientation GetScreenRotation()
    {
      return SystemSettings.ScreenOrientation;
    }

    /// <summary>
    /// Установить поворот экрана
    /// </summary>
    /// <param name="orientation">Задаваемая ориентация экрана</param>
    private static void RotateScreen(ScreenOrientation orientation)
    {
      // The orientation is applied through the system setting and also written to the GDI rotation
      // registry value.
      SystemSettings.ScreenOrientation = orientation;

      int angle;

      switch (orientation)
      {
        // Unknown orientations are written to the registry as 0.
        default:
        case ScreenOrientation.Angle0:
          angle = 0;
          break;

        case ScreenOrientation.Angle90:
          angle = 90;
          break;

        case ScreenOrientation.Angle180:
          angle = 180;
          break;

        case ScreenOrientation.Angle270:
          angle = 270;
          break;
      }

      Registry.SetValue(@"HKEY_LOCAL_MACHINE\System\GDI\ROTATION",
          "Angle",
          angle,
          RegistryValueKind.DWord);
    }

    /// <summary>
    /// Установить поворот экрана
    /// </summary>
    /// <param name="rotation">Угол поворота</param>
    private static void RotateScreen(int rotation)
    {
      ScreenOrientation orientation;

      switch (rotation)
      {
        // Any angle other than 90, 180 or 270, including negative values, becomes 0 degrees.
        default:
        case 0:
          orientation = ScreenOrientation.Angle0;
          break;

        case 90:
          orientation = ScreenOrientation.Angle90;
          break;

        case 180:
          orientation = ScreenOrientation.Angle180;
          break;

        case 270:
          orientation = ScreenOrientation.Angle270;
          break;
      }

      RotateScreen(orientation);
    }

    #endregion Static members

    #region Static fields

    /// <summary>
    /// Исходная ориентация экрана
    /// </summary>
    static ScreenOrientation _originalOrientation;

    /// <summary>
    /// Таймер, сбрасывающий таймер подсветки
    /// </summary>
    static Timer _backlightResetTimer;

    #endregion Static fields
  }
}
