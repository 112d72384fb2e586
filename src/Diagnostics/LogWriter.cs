using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Diagnostics
{
  /// <summary>
  /// Класс для записи в журналы
  /// </summary>
  public class LogWriter : IDisposable
  {
    #region Static Members

    /// <summary>
    /// Set once in the static constructor next to the assembly; changing LogSubDirectory later does
    /// not move it.
    /// </summary>
    readonly static string _baseDirectory;
    static string _logSubdirectory;

    /// <summary>
    /// Поддиректория с журналами
    /// </summary>
    public static string LogSubDirectory
    {
      get
      {
        return _logSubdirectory;
      }
      set
      {
        _logSubdirectory = value;
      }
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    static LogWriter()
    {
      Assembly asm = Assembly.GetExecutingAssembly();
      AssemblyName asmName = asm.GetName();

      // For an assembly named "App" this gives "#App_Logs".
      LogSubDirectory = string.Format("#{0}_Logs", asmName.Name);

      _baseDirectory = Path.Combine(
          Path.GetDirectoryName(new Uri(asmName.CodeBase).LocalPath),
          LogSubDirectory);
    }

    #endregion Static Members

    #region IDisposable

    /// <summary>
    /// Выполняет определенные пользователем задачи, связанные с освобождением
    /// или сбросом неуправляемых ресурсов.
    /// </summary>
    public void Dispose()
    {
      if (IsDisposed)
      {
        return;
      }

      if (_streamWriter != null)
      {
        // Marked disposed only when a writer existed; with no open file a later Dispose still runs
        // these checks.
        IsDisposed = true;
        _isInitialized = false;

        try
        {
          _streamWriter.Close();
        }
        finally
        {
          _streamWriter = null;
        }
      }
    }

    #endregion IDisposable

    #region Members

    /// <summary>
    /// Конструктор по умолчанию
    /// </summary>
    public LogWriter()
      : this(5)
    { }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="maxRotations">
    /// Максимальное количество ротаций журнала</param>
    public LogWriter(int maxRotations)
      : this("Log_{0}.txt", "yyyy-MM-dd_HH`mm`ss", maxRotations)
    { }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="nameTemplate">Шаблон имени журнала</param>
	  /// <param name="timeStampTemplate">Шаблон для создания метки времени (<see cref="DateTime.ToString(string)"/>)</param>
	  /// <param name="maxRotations">Максимальное количество ротаций журнала</param>
	  public LogWriter(string nameTemplate, string timeStampTemplate, int maxRotations)
    {
      _nameTemplate = nameTemplate;
      _timeStampTemplate = timeStampTemplate;
      _maxRotations = maxRotations;

      // Always false here because the field starts false; folder creation happens through the
      // property setter or on first write.
      if (_forceLogFolderCreation)
      {
        EnsureLogsDirectoryExists();
      }
    }

    /// <summary>
    /// Записать описание исключения
    /// </summary>
    /// <param name="ex">Исключение</param>
    /// <param name="description">шаблон описания</param>
    public void WriteException(Exception ex, string description, params object[] args)
    {
      string message = string.Format("{0}\n\n{1}", string.Format(description, args), ex);
      WriteMessage(LogLevel.Error, "{0}", message);
    }

    /// <summary>
    /// 写入消息
    /// </summary>
    /// <param name="logLevel">日志级别</param>
    /// <param name="message">消息模版</param>
    public void WriteMessage(LogLevel logLevel, string message, params object[] args)
    {
      // Debug messages are dropped before the file is opened, so Debug logging never creates a log
      // file.
      if (logLevel == LogLevel.Debug)
      {
        return;
      }

      EnsureInitialized();

      try
      {
        // проверить размер журнала
        if (_streamWriter.BaseStream.Length > MaxLogSize)
        {
          RotateLogs(string.Format("大小超过 {0} 个字节           ", _maxLogSize));
        }

        WriteMessageImpl(logLevel, message, args);
      }
      catch (Exception )
      {
        // noting
      }
    }

    /// <summary>
    /// Произвести ротацию журнала
    /// </summary>
    public bool RotateLogs(string reason)
    {
      try
      {
        // The reason line goes into the old file before it is closed, so each rotated file ends
        // with why it was closed.
        if (IsInitialized)
        {
          if (string.IsNullOrEmpty(reason))
          {
            WriteMessageImpl(LogLevel.Info, "已启动旋转日志 (原因未知).                          ");
          }
          else
          {
            WriteMessageImpl(LogLevel.Info, "已启动旋转日志 (原因: '{0}').                 ", reason);
          }

          _streamWriter.Close();
          _streamWriter = null;

          _isInitialized = false;
        }

        // Old files are pruned before the new file is made, and again inside Initialize after it
        // is created.
        RotateOldLogs();

        Initialize();

        WriteMessageImpl(LogLevel.Info, "记录旋转完成.               ");
        return IsInitialized;
      }
      catch (Exception exception)
      {
        DiagnosticUtils.LogException(
            exception,
            "旋转日志() - 出现异常.                       ");

        return false;
      }
    }

    /// <summary>
    /// Удалить лишние старые журналы
    /// </summary>
    /// <returns>true - если успешно</returns>
    public bool RotateOldLogs()
    {
      try
      {
        if (!Directory.Exists(_baseDirectory))
        {
          return false;
        }

        // With the default template the search pattern is "Log_*.txt".
        string[] strFiles = Directory.GetFiles(_baseDirectory, string.Format(_nameTemplate, "*"));
        int filesQty = strFiles.Length;

        // With 5 rotations and 7 files, the 2 oldest by creation time are deleted.
        int extraFileQty = filesQty - _maxRotations;

        // проверяем если есть лишние файлы
        if ((filesQty > _maxRotations) && (extraFileQty > 0) && (filesQty > extraFileQty))
        {
          // sort oldest --> newest
          Array.Sort<string>(
              strFiles,
              delegate(string x, string y)
              {
                return DateTime.Compare(File.GetCreationTime(x), File.GetCreationTime(y));
              });

          // удаляем файлы
          for (int i = 0; i < extraFileQty; i++)
          {
            string strFile = strFiles[i];
            // Never deletes the file currently in use, even when it is among the oldest.
            if (strFile != FilePath)
            {
              File.Delete(strFile);
            }
          }
        }

        return true;
      }
      catch (Exception exception)
      {
        // Shown with writeLog false, so errors go to the box only, or to the log when the GUI is
        // disabled.
        DiagnosticUtils.ShowExceptionBox(exception, "WipeOldLogs() - failed.", false);
        return false;
      }
    }

    /// <summary>
    /// Ensure logs dirrecory exists
    /// </summary>
    private void EnsureLogsDirectoryExists()
    {
      if (!_isLogDirecoryCreated)
      {
        EnsureDirectoryExists(_baseDirectory);
      }
    }

    /// <summary>
    /// Ensure directory exists
    /// </summary>
    /// <param name="directoryPath">Directory path</param>
    private void EnsureDirectoryExists(string directoryPath)
    {
      if (!Directory.Exists(directoryPath))
      {
        Directory.CreateDirectory(directoryPath);
      }

      _isLogDirecoryCreated = true;
    }

    /// <summary>
    /// Create log file
    /// </summary>
    private bool CreateLogFile()
    {
      try
      {
        InitializeFileName();
        EnsureLogsDirectoryExists();

        // a writer left open by an earlier try is closed before the new file is opened
        if (_streamWriter != null)
        {
          _streamWriter.Close();
        }

        // FileMode.Create truncates any file with the same timestamp name, so two rotations within
        // one second share a file.
        FileStream fileStream = File.Open(
            FilePath,
            FileMode.Create,
            FileAccess.ReadWrite,
            FileShare.ReadWrite);

        _streamWriter = new StreamWriter(fileStream);
        return true;
      }
      catch (Exception exception)
      {
        DiagnosticUtils.ShowExceptionBox(exception, "CreateLogFile() - failed.", false);
        return false;
      }
    }

    /// <summary>
    /// Initialize file name
    /// </summary>
    private void InitializeFileName()
    {
      // For example "Log_2000-01-31_12`30`45.txt"; the timestamp is taken to the second.
      string fileName = string.Format(_nameTemplate, DateTime.Now.ToString(_timeStampTemplate));
      FilePath = Path.Combine(_baseDirectory, fileName);
    }

    /// <summary>
    /// Initialize
    /// </summary>
    private void Initialize()
    {
      // Stays uninitialized if either step fails, so the next write tries to create a file again;
      // a failing step logs through this writer, and that write does not start another try.
      if (_isInitializing)
      {
        return;
      }

      _isInitializing = true;
      try
      {
        if ((CreateLogFile()) && (RotateOldLogs()))
        {
          _isInitialized = true;
        }
      }
      finally
      {
        _isInitializing = false;
      }
    }

    /// <summary>
    /// 确保文件初始化
    /// </summary>
    public void EnsureInitialized()
    {
      if (_isInitialized)
      {
        return;
      }
      Initialize();
    }

    /// <summary>
    /// Write message
    /// </summary>
    /// <param name="logLevel">Log level</param>
    /// <param name="message">Message</param>
	  /// <param name="args">Аргументы для <see cref="String.Format(string,object[])"/></param>
    private void WriteMessageImpl(LogLevel logLevel, string message, params object[] args)
    {
      try
      {
        // compose line
        string regLine = string.Format(
            "{0} [{1}]: <{2}>",
            DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss"),
            logLevel,
            string.Format(message, args));

        // Flushed after every line so the size check and readers see current data.
        _streamWriter.WriteLine(regLine);
        _streamWriter.Flush();
      }
      catch (Exception)
      {
        // do not cause recursion
      }
    }

    #endregion Members

    #region Properties

    /// <summary>
    /// Путь к файлу
    /// </summary>
    public string FilePath { get; private set; }

    /// <summary>
    /// Принудительное создание папки с журналами
    /// </summary>
    public bool ForceLogFolderCreation
    {
      get
      {
        return _forceLogFolderCreation;
      }
      set
      {
        if (_forceLogFolderCreation == value)
        {
          return;
        }

        _forceLogFolderCreation = value;

        if (value)
        {
          EnsureLogsDirectoryExists();
        }
      }
    }
    /// <summary>
    /// 当前日志大小
    /// </summary>
    long _maxLogSize = 1024 * 1024;

    /// <summary>
    /// 当前日志大小
    /// </summary>
    public long MaxLogSize
    {
      get
      {
        return _maxLogSize;
      }
      set
      {
        _maxLogSize = value;
      }
    }

    /// <summary>
    /// 是否调用了<see cref="LogWriter.Dispose()"/>
    /// </summary>
    public bool IsDisposed { get; private set; }

    /// <summary>
    /// 是否初始化完成
    /// </summary>
    public bool IsInitialized
    {
      get
      {
        return _isInitialized;
      }
      // Setting true runs Initialize, which opens a new file; setting false only clears the flag
      // and leaves the current writer open.
      set
      {
        if (_isInitialized == value)
        {
          return;
        }

        _isInitialized = value;

        if (value)
        {
          Initialize();
        }
      }
    }

    #endregion Properties

    #region Fields

    readonly int _maxRotations;
    readonly string _nameTemplate;
    readonly string _timeStampTemplate;

    bool _isInitialized;
    bool _isInitializing;
    StreamWriter _streamWriter;
    bool _isLogDirecoryCreated;
    bool _forceLogFolderCreation;

    #endregion Fields
  }
}
