namespace KeepScreenReadable
{
  /// <summary>
  /// Запуск: KeepScreenReadable.exe APP [KEEP_BACKLIGHT] [ROTATION] [SCRIPT]
  /// </summary>
  static class Program
  {
    static void Main(string[] args)
    {
      ReadabilityKeeper.Start(args[0],
          args.Length > 1 && bool.Parse(args[1]),
          args.Length > 2 ? int.Parse(args[2]) : 0,
          args.Length > 3 ? args[3] : null);
    }
  }
}
