/*
 * Modal prompt shown while the instrument application runs. OK constructs
 * Agilent.SA.Utility.TermXsa with true and then sets DialogResult.OK. Cancel, or Escape through
 * CancelButton, gives DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BackupRestoreAlignDataWizard
{
    /// <summary>
    /// Tells the user that the instrument application is running and must be closed to go on.
    /// OK closes it and returns OK from ShowDialog; Cancel leaves it running and returns Cancel.
    /// </summary>
    public class ClosingXsaMsgBox : Form
    {
        private Label m_message;
        private Button m_okButton;
        private Button m_cancelButton;

        public ClosingXsaMsgBox()
        {
            InitializeComponent();
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            new Agilent.SA.Utility.TermXsa(true);
            // Setting DialogResult closes the modal form and makes ShowDialog return this value.
            // It is reached only after the TermXsa constructor has returned.
            this.DialogResult = DialogResult.OK;
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.m_message = new Label();
            this.m_okButton = new Button();
            this.m_cancelButton = new Button();
            this.m_message.Location = new Point(12, 12);
            this.m_message.Size = new Size(360, 60);
            this.m_message.Text = "The instrument application is running. It must be closed to back up or restore alignment data." +
                                  Environment.NewLine + "Click OK to close it, or Cancel to exit.";
            this.m_okButton.Location = new Point(216, 80);
            this.m_okButton.Size = new Size(75, 23);
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new EventHandler(this.m_okButton_Click);
            this.m_cancelButton.Location = new Point(297, 80);
            this.m_cancelButton.Size = new Size(75, 23);
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.Click += new EventHandler(this.m_cancelButton_Click);
            this.ClientSize = new Size(384, 115);
            this.Controls.Add(this.m_message);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.CancelButton = this.m_cancelButton;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Text = "Closing the instrument application";
        }
    }
}
