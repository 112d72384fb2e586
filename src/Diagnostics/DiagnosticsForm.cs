/*
 * Shows a block of text in a modal window whose multiline text box fills the client area and whose
 * single menu item closes it. ShowMessage puts the text in place and then blocks in ShowDialog;
 * the menu item's Click handler ends that wait by calling Close. The caller keeps ownership of the
 * form and disposes it afterwards, as ShowExceptionBox does with a using block.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Diagnostics
{
    /// <summary>
    /// Диалог диагностики
    /// </summary>
    public class DiagnosticsForm : System.Windows.Forms.Form
    {
        #region Fields

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu _mainMenu;
        private System.Windows.Forms.MenuItem _continueMenuItem;
        private System.Windows.Forms.TextBox _textBox;

        #endregion Fields

        /// <summary>
        /// Конструктор
        /// </summary>
        public DiagnosticsForm()
        {
            InitializeComponent();
        }

        #region Members

        /// <summary>
        /// Показать диалог с сообщением
        /// </summary>
        public void ShowMessage(string message)
        {
            _textBox.Text = message;
            // Blocks the calling thread until the form closes, which is why the text is assigned
            // first.
            ShowDialog();
        }

        #endregion Members

        #region EventHandlers

        #region ContinueMenuItem.Click

        /// <summary>
        /// Обработчик пункта меню «Продолжить»
        /// </summary>
        private void _continueMenuItem_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        #endregion ContinueMenuItem.Click

        #endregion

        #region Overrides

        /// <summary>
        /// Dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion Overrides

        #region Designer support

        private void InitializeComponent()
        {
            this._mainMenu = new System.Windows.Forms.MainMenu();
            this._continueMenuItem = new System.Windows.Forms.MenuItem();
            this._textBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // _mainMenu
            // 
            this._mainMenu.MenuItems.Add(this._continueMenuItem);
            // 
            // _continueMenuItem
            // 
            this._continueMenuItem.Text = "Продолжить";
            this._continueMenuItem.Click += new System.EventHandler(this._continueMenuItem_Click);
            // 
            // _textBox
            // 
            this._textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._textBox.Location = new System.Drawing.Point(0, 0);
            this._textBox.Multiline = true;
            this._textBox.Name = "_textBox";
            this._textBox.Size = new System.Drawing.Size(240, 268);
            this._textBox.TabIndex = 0;
            // 
            // DiagnosticsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this._textBox);
            this.Menu = this._mainMenu;
            this.Name = "DiagnosticsForm";
            this.Text = "DiagnosticsForm";
            this.ResumeLayout(false);
        }

        #endregion Designer support
    }
}
