using System;
using System.Drawing;
using System.Windows.Forms;
using Diagnostics;
using Zalrorex.Controls;

namespace FilePathSelectorExample
{
  /// <summary>
  /// Пример: форма с селектором пути для открытия и для сохранения файла
  /// </summary>
  public class ExampleForm : Form
  {
    /// <summary>
    /// Конструктор
    /// </summary>
    public ExampleForm()
    {
      Text = "FilePathSelector";
      // селектор пишет белым, поэтому фон тёмный
      BackColor = Color.DimGray;

      foreach (FilePathSelector.SelectorType type in Enum.GetValues(typeof(FilePathSelector.SelectorType)))
      {
        FilePathSelector selector = new FilePathSelector
          {
            Name = type.ToString(),
            Selector = type,
            Filter = "Все файлы (*.*)|*.*",
            Top = 10 + Controls.Count * 30,
            Left = 10
          };

        // выбранный путь показывается и пишется в журнал
        selector.PathSelected += delegate
          {
            DiagnosticUtils.ShowInfoBox("{0}: {1}", selector.Selector, selector.SelectedPath);
          };

        Controls.Add(selector);
      }
    }

    [STAThread]
    static void Main()
    {
      Application.Run(new ExampleForm());
    }
  }
}
