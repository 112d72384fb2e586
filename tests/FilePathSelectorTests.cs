/*
 * These tests check the example form's two FilePathSelector controls by answering the real open
 * and save dialogs. Each selector is found by its type's name, its button is clicked inside
 * Modal.Answer, and the dialog's buttons are pressed by their labels. The results are checked in
 * the selector's path, in its last dialog result, in the PathSelected event, and in the info box
 * and log line that the example form produces.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FilePathSelectorExample;
using Xunit;
using Zalrorex.Controls;

namespace Tests
{
  public class FilePathSelectorTests : IDisposable
  {
    /// <summary>
    /// Each test gets its own temporary folder, which Dispose deletes with everything in it.
    /// </summary>
    readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    readonly ExampleForm _example = new ExampleForm();

    public FilePathSelectorTests()
    {
      Directory.CreateDirectory(_folder);
      _example.Show();
    }

    public void Dispose()
    {
      _example.Dispose();
      Directory.Delete(_folder, true);
    }

    FilePathSelector Selector(FilePathSelector.SelectorType type)
    {
      // ExampleForm gives each selector the name of its SelectorType, so the name lookup finds
      // exactly one control.
      return (FilePathSelector)_example.Controls[type.ToString()];
    }

    static Action<Form> Press(string button)
    {
      // Returns an answer for Modal.Answer that clicks the dialog button with this exact label.
      return form => form.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
    }

    [Fact]
    public void OkInTheOpenDialogPutsThePathInTheBoxAndTheExampleShowsAndLogsIt()
    {
      File.WriteAllText(Path.Combine(_folder, "chosen.txt"), "");
      FilePathSelector selector = Selector(FilePathSelector.SelectorType.OpenFile);
      selector.InitialDirecory = _folder;
      selector.InitialFileName = "chosen.txt";
      string selected = null;
      selector.PathSelected += delegate { selected = selector.SelectedPath; };

      // The first answer handles the open dialog. The second, empty answer lets the example's info
      // box be recorded and closed, so shown[1] is that box.
      Form[] shown = Modal.Answer(() => selector.SelectorButton.PerformClick(), dialog =>
      {
        Assert.Equal("Open", dialog.Text);
        Assert.Contains(dialog.Controls.OfType<ComboBox>(), filter => filter.Text == "Все файлы (*.*)");
        Press("Open")(dialog);
      }, box => { }).ToArray();

      string path = Path.Combine(_folder, "chosen.txt");
      Assert.Equal("...", selector.SelectorButton.Text);
      // The text box ends at or before the left edge of the button, so the two do not overlap.
      Assert.True(selector.PathTextBox.Right <= selector.SelectorButton.Left);
      Assert.Equal(path, selector.SelectedPath);
      Assert.Equal(path, selected);
      Assert.Equal(DialogResult.OK, selector.LastResult);
      Assert.Equal("OpenFile: " + path, Modal.BoxText(shown[1]));
      Assert.Contains(Modal.LogLines(), line => line.EndsWith("[Info]: <OpenFile: " + path + ">"));
    }

    [Fact]
    public void CancelInTheSaveDialogLeavesTheBoxAsItWas()
    {
      FilePathSelector selector = Selector(FilePathSelector.SelectorType.SaveFile);
      selector.SelectedPath = "kept";
      bool selected = false;
      selector.PathSelected += delegate { selected = true; };

      // Cancel closes the dialog without firing PathSelected and keeps the earlier path.
      Form dialog = Modal.Answer(() => selector.SelectorButton.PerformClick(), Press("Cancel")).Single();

      Assert.Equal("Save As", dialog.Text);
      Assert.Equal("kept", selector.SelectedPath);
      Assert.False(selected);
      Assert.Equal(DialogResult.Cancel, selector.LastResult);
    }

    [Fact]
    public void SelectClickFiresOnAClickInThePathBox()
    {
      FilePathSelector selector = Selector(FilePathSelector.SelectorType.OpenFile);
      int clicks = 0;
      selector.SelectClick += delegate { clicks++; };

      // OnClick is protected, so it is called through reflection; this raises the text box's Click
      // the same way a real click would.
      typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
          .Invoke(selector.PathTextBox, new object[] { EventArgs.Empty });
      Assert.Equal(1, clicks);
    }
  }
}
