namespace Diagnostics
{
  /// <summary>
  /// Уровень записи в журнал
  /// </summary>
  public enum LogLevel
  {
    /// <summary>
    /// Отладочная информация, в журнал не пишется
    /// </summary>
    Debug,

    /// <summary>
    /// Информация
    /// </summary>
    Info,

    /// <summary>
    /// Предупреждение
    /// </summary>
    Warning,

    /// <summary>
    /// Ошибка
    /// </summary>
    Error,

    /// <summary>
    /// Фатальная ошибка
    /// </summary>
    Fatal
  }
}
