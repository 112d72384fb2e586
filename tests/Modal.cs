using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Diagnostics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
  /// <summary>
  /// Answers the modal window that a call opens, and reads what the static log holds
  /// </summary>
  static class Modal
  {
    /// <summary>
    /// Runs show; each modal form that opens meanwhile is handed to the next answer and closed
    /// after it. Returns those forms.
    /// </summary>
    public static List<Form> Answer(Action show, params Action<Form>[] answers)
    {
      List<Form> seen = new List<Form>();
      Timer timer = new Timer { Interval = 100 };
      timer.Tick += delegate
      {
        Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !seen.Contains(f));
        if (form == null)
        {
          return;
        }

        seen.Add(form);
        try
        {
          if (seen.Count <= answers.Length)
          {
            answers[seen.Count - 1](form);
          }
        }
        finally
        {
          if (form.Visible)
          {
            form.Close();
          }
        }
      };
      timer.Start();
      try
      {
        show();
      }
      finally
      {
        timer.Dispose();
      }

      return seen;
    }

    /// <summary>
    /// The text of Mono's message box form
    /// </summary>
    public static string BoxText(Form box)
    {
      return (string)BoxField(box, "msgbox_text");
    }

    /// <summary>
    /// The kind of alert (Information, Warning, Error, Question) that Mono's message box form takes
    /// from its icon
    /// </summary>
    public static string BoxAlert(Form box)
    {
      return BoxField(box, "alert_type").ToString();
    }

    static object BoxField(Form box, string name)
    {
      return box.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
    }

    /// <summary>
    /// Folder of the logs written by DiagnosticUtils: beside Diagnostics.dll
    /// </summary>
    public static string LogFolder
    {
      get
      {
        return Path.Combine(Path.GetDirectoryName(new Uri(typeof(LogWriter).Assembly.CodeBase).LocalPath), "#Diagnostics_Logs");
      }
    }

    /// <summary>
    /// The lines of every log file that DiagnosticUtils wrote
    /// </summary>
    public static string[] LogLines()
    {
      if (!Directory.Exists(LogFolder))
      {
        return new string[0];
      }

      return Directory.GetFiles(LogFolder, "Log_*.txt").SelectMany(ReadShared).ToArray();
    }

    /// <summary>
    /// The lines of a file that a writer still holds open
    /// </summary>
    public static string[] ReadShared(string path)
    {
      using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
      {
        return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
      }
    }
  }
}
