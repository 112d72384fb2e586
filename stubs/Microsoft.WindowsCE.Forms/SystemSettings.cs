// Stand-in for the Compact Framework's Microsoft.WindowsCE.Forms, which no registry serves: the
// device's screen is not here, so only what ReadabilityKeeper uses is kept, and the orientation set
// on SystemSettings is only remembered.

namespace Microsoft.WindowsCE.Forms
{
  /// <summary>
  /// Поворот экрана
  /// </summary>
  public enum ScreenOrientation
  {
    Angle0,
    Angle90,
    Angle180,
    Angle270
  }

  /// <summary>
  /// Системные настройки устройства
  /// </summary>
  public static class SystemSettings
  {
    /// <summary>
    /// Текущий поворот экрана
    /// </summary>
    public static ScreenOrientation ScreenOrientation { get; set; }
  }
}
