/*
 * Pairs a text box holding a path with a button that opens an open-file or a save-file dialog,
 * chosen by Selector. The click handler builds the dialog from InitialFileName, Filter and
 * InitialDirecory, stores the dialog's result in LastResult, and only on OK writes the chosen file
 * name into the text box and then raises PathSelected. SelectedPath reads and writes the text box
 * directly, so typing in the box and setting InitialFileName both change it; the dialog itself is
 * seeded from InitialFileName, not from the box's current text. SelectClick passes handlers
 * straight to the text box's Click event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zalrorex.Controls
{
    /// <summary>
    /// Пользовательский элемент для выбора пути
    /// </summary>
    public class FilePathSelector : UserControl
    {
        #region InnerTypes

        /// <summary>
        /// Тип селектора
        /// </summary>
        public enum SelectorType
        {
            /// <summary>
            /// Открытие файла
            /// </summary>
            OpenFile,

            /// <summary>
            /// Сохранение файла
            /// </summary>
            SaveFile
        }

        #endregion InnerTypes

        #region Fields

        /// <summary>
        /// Chooses which dialog the select button opens; any value outside the two enum members
        /// makes the click handler throw, and that exception is logged there.
        /// </summary>
        private SelectorType _selector;
        /// <summary>
        /// Seeds the dialog's FileName on each click; setting it also overwrites the text box, but
        /// later edits in the box do not change this value.
        /// </summary>
        private string _initialFileName;
        private string _initialDirectory;
        private string _filter;
        /// <summary>
        /// Holds the result of the most recent dialog; a click that throws before the dialog
        /// returns leaves the previous value, and it starts as the default DialogResult, None.
        /// </summary>
        private DialogResult _lastResult;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox _path;
        private System.Windows.Forms.Button _btnSelect;

        #endregion Fields

        #region Members

        /// <summary>
        /// Событие, вызываемое после выбора пути
        /// </summary>
        public event EventHandler PathSelected;

        /// <summary>
        /// Событие щелчка по текстовому полю пути
        /// </summary>
        public event EventHandler SelectClick
        {
            add
            {
                // Handlers are attached to the inner text box, so they receive the text box, not
                // this control, as sender, and they fire when the box is clicked, not the button.
                _path.Click += value;
            }
            remove
            {
                _path.Click -= value;
            }
        }

        #endregion Members

        #region Constructor

        /// <summary>
        /// Конструктор
        /// </summary>
        public FilePathSelector()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Тип селектора
        /// </summary>
        public SelectorType Selector
        {
            get
            {
                return _selector;
            }
            set
            {
                _selector = value;
            }
        }

        /// <summary>
        /// Имя начального файла
        /// </summary>
        public string InitialFileName
        {
            get
            {
                return _initialFileName;
            }
            set
            {
                _initialFileName = value;
                // Copying the value into the text box makes the initial name the visible path
                // until the user or a dialog replaces it.
                SelectedPath = value;
            }
        }

        /// <summary>
        /// Имя начального каталога
        /// </summary>
        public string InitialDirecory
        {
            get
            {
                return _initialDirectory;
            }
            set
            {
                _initialDirectory = value;
            }
        }

        /// <summary>
        /// Выбранный путь
        /// </summary>
        public string SelectedPath
        {
            get
            {
                // Returns the live text box contents, so it includes whatever the user typed,
                // whether or not a dialog was used.
                return _path.Text;
            }
            set
            {
                _path.Text = value;
            }
        }

        /// <summary>
        /// Фильтр файлов
        /// </summary>
        public string Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                _filter = value;
            }
        }

        /// <summary>
        /// Результат последнего действия
        /// </summary>
        public DialogResult LastResult
        {
            get
            {
                return _lastResult;
            }
            private set
            {
                _lastResult = value;
            }
        }

        /// <summary>
        /// Доступ только для чтения из текстового поля
        /// </summary>
        public bool ReadOnly
        {
            // Only blocks typing in the box; the select button still writes the chosen path into
            // it.
            get
            {
                return _path.ReadOnly;
            }
            set
            {
                _path.ReadOnly = value;
            }
        }

        /// <summary>
        /// Текстовое поле для ввода пути
        /// </summary>
        public TextBox PathTextBox
        {
            get
            {
                return _path;
            }
        }

        /// <summary>
        /// Кнопка выбора пути
        /// </summary>
        public Button SelectorButton
        {
            get
            {
                return _btnSelect;
            }
        }

        #endregion Properties

        #region Members

        /// <summary>
        /// Событие, вызываемое после выбора пути
        /// </summary>
        protected virtual void OnPathSelected()
        {
            // The click handler calls this only after OK and after SelectedPath is updated, so
            // subscribers read the newly chosen path.
            if (PathSelected != null)
            {
                PathSelected(this, EventArgs.Empty);
            }
        }

        #endregion Members

        #region EventHandlers

        /// <summary>
        /// Обработчик нажатия кнопки выбора пути
        /// </summary>
        private void _btnSelect_Click(object sender, EventArgs e)
        {
            // Every failure here, including a bad Selector value or a dialog exception, is caught
            // and logged, so a click can end with no result and no event.
            try
            {

                switch (Selector)
                {
                    case SelectorType.OpenFile:
                        {
                            // FileName, Filter and InitialDirectory are taken from the stored
                            // properties on every click, so changes made between clicks apply to
                            // the next dialog; the using block disposes the dialog even if
                            // ShowDialog throws.
                            using (OpenFileDialog dialog = new OpenFileDialog
                                                    {
                                                        FileName = InitialFileName,
                                                        Filter = Filter,
                                                        InitialDirectory = InitialDirecory
                                                    })
                            {
                                LastResult = dialog.ShowDialog();
                                // Cancel or any other result leaves the text box untouched and
                                // raises no event; only LastResult changes.
                                if (LastResult == DialogResult.OK)
                                {
                                    SelectedPath = dialog.FileName;
                                    OnPathSelected();
                                }
                            }
                            break;
                        }

                    case SelectorType.SaveFile:
                        {
                            using (SaveFileDialog dialog = new SaveFileDialog
                                                    {
                                                        FileName = InitialFileName,
                                                        Filter = Filter,
                                                        InitialDirectory = InitialDirecory
                                                    })
                            {
                                LastResult = dialog.ShowDialog();
                                if (LastResult == DialogResult.OK)
                                {
                                    SelectedPath = dialog.FileName;
                                    OnPathSelected();
                                }
                            }
                            break;
                        }

                    default:
																							throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception exception)
            {
                // Exceptions from PathSelected handlers also land here because OnPathSelected runs
                // inside the try; they are logged and not passed on, and by then SelectedPath has
                // already changed.
                Diagnostics.DiagnosticUtils.LogException(exception);
            }


        }

        #endregion EventHandlers

        #region Overrides

        /// <summary>
        /// Dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Overrides

        #region Designer support

        /// <summary>
        /// Position, size, text and other layout values of both controls and of this control come
        /// from the resources for this type under the keys c_path, c_btnSelect and $this, so layout
        /// changes belong there rather than in this method.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilePathSelector));
            this._path = new System.Windows.Forms.TextBox();
            this._btnSelect = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _path
            // 
            resources.ApplyResources(this._path, "c_path");
            this._path.Name = "c_path";
            // 
            // _btnSelect
            // 
            resources.ApplyResources(this._btnSelect, "c_btnSelect");
            this._btnSelect.Name = "c_btnSelect";
            this._btnSelect.Click += new System.EventHandler(this._btnSelect_Click);
            // 
            // FilePathSelector
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this._btnSelect);
            this.Controls.Add(this._path);
            this.ForeColor = System.Drawing.Color.White;
            this.Name = "FilePathSelector";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);

        }


        #endregion Designer support
    }
}
