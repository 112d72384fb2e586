using System;
using System.Runtime.InteropServices;
using Diagnostics;

namespace Zalrorex.Native
{
  /// <summary>
  /// Вызовы системных функций устройства
  /// </summary>
  public class Native
  {
    #region Constants

    /// <summary>
    /// Перезагрузка устройства
    /// </summary>
    const uint EWX_REBOOT = 2;

    /// <summary>
    /// Отключение устройства
    /// </summary>
    const uint EWX_POWEROFF = 8;

    /// <summary>
    /// Имя системного питания для <see cref="SetPowerRequirement"/>
    /// </summary>
    public const int POWER_NAME = 0x00000001;

    /// <summary>
    /// Режим питания
    /// </summary>
    public const int PPN_UNATTENDEDMODE = 3;

    #endregion Constants

    #region Imports

    /// <summary>
    /// Выполнить операцию для всей системы
    /// </summary>
    /// <param name="uFlags">Операция для выполнения</param>
    /// <param name="dwReserved">Зарезервировано, не используется</param>
    /// <returns>Негативно, если операция завершилась неудачей</returns>
    [DllImport("aygshell.dll")]
    private static extern bool ExitWindowsEx(uint uFlags, int dwReserved);

    /// <summary>
    /// Reset system idle timer
    /// </summary>
    [DllImport("coredll.dll")]
    public static extern void SystemIdleTimerReset();

    /// <summary>
    /// 设置设备电源状态请求
    /// </summary>
    /// <param name="deviceName"></param>
    /// <param name="state"></param>
    /// <param name="dwDeviceFlags"></param>
    /// <param name="name"></param>
    /// <param name="reserved"></param>
    /// <returns></returns>
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int SetPowerRequirement(string deviceName, DevicePowerState state,
        uint dwDeviceFlags, string name, ulong reserved);

    /// <summary>
    /// Release power request
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int ReleasePowerRequirement(int requirement);

    /// <summary>
    /// Set device power
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int SetDevicePower(string pvDevice, int dwDeviceFlags, DevicePowerState DeviceState);

    /// <summary>
    /// Get device power
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int GetDevicePower(string pvDevice, int dwDeviceFlags,
        ref DevicePowerState DeviceState);

    /// <summary>
    /// Notify monitor / external power
    /// </summary>
    [DllImport("coredll.dll", SetLastError = true)]
    public static extern int DevicePowerNotify(string device, DevicePowerState state, int flags);

    /// <summary>
    /// Notify power policy
    /// </summary>
    [DllImport("coredll.dll", SetLastError = false)]
    public static extern bool PowerPolicyNotify(int dwMessage, int onOrOff);

    #endregion Imports

    #region Members

    /// <summary>
    /// Перезагрузка устройства
    /// </summary>
    public static void Reboot()
    {
      ExitWindowsEx(EWX_REBOOT, 0);
    }

    /// <summary>
    /// Отключение устройства
    /// </summary>
    public static void PowerOff()
    {
      ExitWindowsEx(EWX_POWEROFF, 0);
    }

    /// <summary>
    /// Включить\выключить подсветку
    /// </summary>
    /// <param name="on">true для включения подсветки и false для выключения</param>
    public static bool SetBackLight(bool on)
    {
      // The exceptions caught are only managed ones; a failing native call returns an error code
      // instead, which is not checked, so this returns true.
      try
      {
        // an earlier request is released first, so only the state asked now is held
        if (_requirement != 0)
        {
          ReleaseBackLight();
        }

        if (on)
        {
          // set backlight to full power
          _requirement = SetPowerRequirement("BKL1:", DevicePowerState.D0, POWER_NAME, null, 0);
        }
        else
        {
          // set backlight to power off
          _requirement = SetPowerRequirement("BKL1:", DevicePowerState.D4, POWER_NAME, null, 0);
        }

        return true;
      }
      catch (Exception exception)
      {
        DiagnosticUtils.LogException(exception);
        return false;
      }
    }

    /// <summary>
    /// Освободить ссылку на запрос подсветки
    /// </summary>
    /// <returns></returns>
    public static bool ReleaseBackLight()
    {
      try
      {
        // Only the most recent handle is stored; it is forgotten once released.
        ReleasePowerRequirement(_requirement);
        _requirement = 0;
        return true;
      }
      catch (Exception exception)
      {
        DiagnosticUtils.LogException(exception);
        return false;
      }
    }

    /// <summary>
    /// Keep device awake by device or not
    /// </summary>
    public static bool KeepPower(bool on)
    {
      try
      {
        if (on)
        {
          // Enters unattended mode when on is true and leaves it when false; the returned flag is
          // not checked.
          PowerPolicyNotify(PPN_UNATTENDEDMODE, 1);
        }
        else
        {
          //неконтролируемый режим, power policy.
          PowerPolicyNotify(PPN_UNATTENDEDMODE, 0);
        }

        return true;
      }
      catch (Exception exception)
      {
        DiagnosticUtils.LogException(exception);
        return false;
      }
    }

    #endregion Members

    #region Nested

    /// <summary>
    /// Enumeration of power state values.
    /// </summary>
    public enum DevicePowerState
    {
      /// <summary>
      /// No power state specified. Do not change from current state.
      /// </summary>
      Unspecified = -1,

      /// <summary>
      /// Full on: full power, full functionality
      /// </summary>
      D0 = 0,

      /// <summary>
      /// Low on: fully functional at low power/performance
      /// </summary>
      D1 = 1,

      /// <summary>
      /// Standby: partially powered with automatic wake
      /// </summary>
      D2 = 2,

      /// <summary>
      /// Sleep: partially powered with device initiated wake
      /// </summary>
      D3 = 3,

      /// <summary>
      /// Off: unpowered
      /// </summary>
      D4 = 4,
    }

    #endregion Nested

    #region Fields

    /// <summary>
    /// Запрос на сохранение подсветки
    /// </summary>
    static int _requirement;

    #endregion Fields
  }
}
