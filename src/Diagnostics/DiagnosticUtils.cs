using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Diagnostics
{
    /// <summary>
    /// 诊断工具
    /// </summary>
    public class DiagnosticUtils
    {
        #region Static Members

        /// <summary>
        /// 用于登陆
        /// </summary>
        private static readonly LogWriter _logWriter = new LogWriter();

        /// <summary>
        /// 是否关闭图形界面
        /// </summary>
        private static bool _isGuiDisabled;

        /// <summary>
        /// 关闭图像界面
        /// </summary>
        public static bool IsGuiDisabled
        {
            // When true, exception dialogs and confirmation prompts are not shown; ShowMessageBox
            // does not check this flag and still shows its box.
            get
            {
                return _isGuiDisabled;
            }
            set
            {
                _isGuiDisabled = value;
            }
        }

        /// <summary>
        /// 最大登陆大小
        /// </summary>
        public static long MaxLogSize
        {
            // Passes straight through to the shared writer; the size is in bytes and is checked
            // before each write.
            get
            {
                return _logWriter.MaxLogSize;
            }
            set
            {
                _logWriter.MaxLogSize = value;
            }
        }

        /// <summary>
        /// 强制生成日志文件夹
        /// </summary>
        public static bool ForceLogFolderCreation
        {
            get
            {
                return _logWriter.ForceLogFolderCreation;
            }
            set
            {
                _logWriter.ForceLogFolderCreation = value;
            }
        }

		/// <summary>
		/// 写信息
		/// </summary>
		/// <param name="message">模版</param>
		/// <param name="args">参数</param>
		public static void LogInfo(string message, params object[] args)
		{
			LogMessage(LogLevel.Info, message, args);
		}

		/// <summary>
		/// 写DEBUG信息
		/// </summary>
		/// <param name="message">模版</param>
		/// <param name="args">参数</param>
		[Conditional("DEBUG")]
		public static void LogDebug(string message, params object[] args)
		{
			// Because of the Conditional attribute, calls disappear from non-DEBUG builds, and the
			// writer also drops Debug level, so nothing is logged at all.
			LogMessage(LogLevel.Debug, message, args);
		}

		/// <summary>
		/// 写警告信息
		/// </summary>
		/// <param name="message">模版</param>
		/// <param name="args">参数</param>
		public static void LogWarning(string message, params object[] args)
		{
			LogMessage(LogLevel.Warning, message, args);
		}

		/// <summary>
		/// 写错误信息
		/// </summary>
		/// <param name="message">模版</param>
		/// <param name="args">参数</param>
		public static void LogError(string message, params object[] args)
		{
			LogMessage(LogLevel.Error, message, args);
		}

		/// <summary>
		/// 写致命错误
		/// </summary>
		/// <param name="message">模版</param>
		/// <param name="args">参数</param>
		public static void LogFatal(string message, params object[] args)
		{
			LogMessage(LogLevel.Fatal, message, args);
		}

        /// <summary>
        /// 写信息
        /// </summary>
        /// <param name="logLevel">日志级别</param>
        /// <param name="message">模版</param>
        /// <param name="args">参数</param>
        public static void LogMessage(LogLevel logLevel, string message, params object[] args)
        {
            // All static logging goes through one shared writer, which opens its file lazily on
            // the first non-Debug message.
            _logWriter.WriteMessage(logLevel, message, args);
        }

        /// <summary>
        /// 写信息
        /// </summary>
        /// <param name="ex">异常</param>
        public static void LogException(Exception ex)
        {
            // An empty description still becomes the "{0}\n\n{1}" layout, so the logged text
            // starts with two line breaks.
            LogException(ex, string.Empty);
        }

        /// <summary>
        /// 写信息
        /// </summary>
        /// <param name="ex">异常</param>
        /// <param name="description">模版</param>
        /// <param name="args">参数</param>
        public static void LogException(Exception ex, string description, params object[] args)
        {
            _logWriter.WriteException(ex, description, args);
        }

		/// <summary>
		/// 显示弹框警告信息.同时写入日志
		/// </summary>
		/// <param name="message">信息模版</param>
		/// <param name="args">参数</param>
		public static void ShowWarningBox(string message, params object[] args)
    {
        ShowWarningBox(true, message, args);
    }

    /// <summary>
    /// 显示弹框警告信息
    /// <para>
    /// <param name="writeLog"> Сохранить запись в журнал</param>
    /// </para>
    /// </summary>
    /// <param name="message">信息模版</param>
    /// <param name="args">参数</param>
    public static void ShowWarningBox(bool writeLog, string message, params object[] args)
    {
        ShowMessageBox(LogLevel.Warning, writeLog, message, args);
    }

    /// <summary>
    /// 显示弹框信息.同时写入日志
    /// </summary>
    /// <param name="message">信息模版</param>
    /// <param name="args">参数</param>
    public static void ShowInfoBox(string message, params object[] args)
    {
        ShowMessageBox(LogLevel.Info, message, args);
    }

    /// <summary>
    /// 显示弹框信息.同时写入日志
    /// </summary>
    /// <param name="logLevel">日志级别</param>
    /// <param name="message">信息模版</param>
    /// <param name="args">参数</param>
    public static void ShowMessageBox(LogLevel logLevel, string message, params object[] args)
    {
        ShowMessageBox(logLevel, true, message, args);
    }

    /// <summary>
    /// 显示弹框信息.
    /// <para>
    /// 如果<paramref name="writeLog"/> 是true，则信息同时写入日志
    /// </para>
    /// </summary>
    /// <param name="logLevel">日志级别</param>
    /// <param name="writeLog">写入日志标志</param>
    /// <param name="message">信息模版</param>
    /// <param name="args">参数</param>
    public static void ShowMessageBox(LogLevel logLevel, bool writeLog, string message, params object[] args)
    {
        // The message is formatted only when arguments are given, so a message containing literal
        // braces without arguments is shown as is.
        if (args != null && args.Length > 0)
        {
            message = string.Format(message, args);
        }

        MessageBoxIcon messageBoxIcon;
        switch (logLevel)
        {
            case LogLevel.Debug:
                messageBoxIcon = MessageBoxIcon.None;
                break;

            case LogLevel.Info:
            default:
                messageBoxIcon = MessageBoxIcon.Asterisk;
                break;

            case LogLevel.Warning:
                messageBoxIcon = MessageBoxIcon.Exclamation;
                break;

            case LogLevel.Error:
                messageBoxIcon = MessageBoxIcon.Error;
                break;

            case LogLevel.Fatal:
                messageBoxIcon = MessageBoxIcon.Hand;
                break;
        }

        // The level name is used as the caption; the box is shown even when IsGuiDisabled is true.
        MessageBox.Show(message
            , logLevel.ToString()
            , MessageBoxButtons.OK
            , messageBoxIcon
            , MessageBoxDefaultButton.Button1);

        if (writeLog)
        {
            // The already formatted text is passed as the argument, so braces in the argument
            // values are not formatted a second time.
            LogMessage(logLevel, "{0}", message);
        }
    }

    /// <summary>
    /// 显示异常信息
    /// </summary>
    /// <param name="ex"></param>
    public static void ShowExceptionBox(Exception ex)
    {
        ShowExceptionBox(ex, "");
    }

    /// <summary>
    /// 显示异常信息
    /// </summary>
    /// <param name="ex">异常</param>
    /// <param name="description">信息模板. 如果不是<see cref="String.Empty">empty</see> 展示详细信息</param>
    public static void ShowExceptionBox(Exception ex, string description)
    {
        ShowExceptionBox(ex, description, true);
    }

    /// <summary>
    /// 显示异常信息
    /// </summary>
    /// <param name="ex">异常</param>
    /// <param name="description">信息模板. 如果不是<see cref="String.Empty">empty</see> 展示详细信息</param>
    /// <param name="writeLog">true если необходимо сохранить запись в журнал</param>
    public static void ShowExceptionBox(Exception ex, string description, bool writeLog)
    {
        // The description is used as is, not as a format string, and the exception's full ToString
        // follows after a blank line.
        string message = string.Format("{0}\n\n{1}", description, ex);

        if (writeLog)
        {
            LogError("{0}", message);
        }

        // With the GUI disabled and writeLog false, the message is still logged below, so the
        // exception is recorded in every case.
        if (!IsGuiDisabled)
        {
            using (DiagnosticsForm dlg = new DiagnosticsForm
                {
                    Text = "Исключение"
                })
            {
                dlg.ShowMessage(message);
            }
        }
        else if (!writeLog)
        {
            LogError("{0}", message);
        }
    }

    /// <summary>
    /// Показать диалог подтверждения
    /// </summary>
    /// <param name="question"></param>
    /// <returns></returns>
    public static bool ShowConfirmationBox(string question)
    {
        // With no GUI this answers No, so callers must treat false as also meaning "not asked".
        if (IsGuiDisabled)
        {
            LogWarning("ShowConfirmationBox() - can't show confirmation dialog, because GUI is disabled. Dialog message is '{0}'", question);
            return false;
        }

        DialogResult result = MessageBox.Show(question, "确认     ", MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

        return result == DialogResult.Yes;
    }

    /// <summary>
    /// Произвести ротацию журнала
    /// </summary>
    /// <param name="reason">Причина ротации</param>
    /// <returns></returns>
    public static bool RotateLogs(string reason)
    {
        return _logWriter.RotateLogs(reason);
    }

        #endregion Static Members
    }
}
