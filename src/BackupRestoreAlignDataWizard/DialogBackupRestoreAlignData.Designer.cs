namespace BackupRestoreAlignDataWizard
{
    partial class DialogBackupRestoreAlignData
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogBackupRestoreAlignData));
            this.m_mainPanel = new System.Windows.Forms.Panel();
            this.m_ribbonPanel = new System.Windows.Forms.Panel();
            this.m_page3Panel = new System.Windows.Forms.Panel();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.m_page3PathBox = new System.Windows.Forms.TextBox();
            this.m_page3Textbox = new System.Windows.Forms.RichTextBox();
            this.m_page4Panel = new System.Windows.Forms.Panel();
            this.m_outputBox = new System.Windows.Forms.RichTextBox();
            this.m_page4Path = new System.Windows.Forms.RichTextBox();
            this.m_page4Text = new System.Windows.Forms.TextBox();
            this.m_page1 = new System.Windows.Forms.Panel();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.richTextBox4 = new System.Windows.Forms.RichTextBox();
            this.richTextBox2 = new System.Windows.Forms.RichTextBox();
            this.richTextBox3 = new System.Windows.Forms.RichTextBox();
            this.m_page2Panel = new System.Windows.Forms.Panel();
            this.m_restoreRadioButton = new System.Windows.Forms.RadioButton();
            this.m_backupRadioButton = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.m_backButton = new System.Windows.Forms.Button();
            this.m_nextButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_restoreFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.m_backupFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.m_mainPanel.SuspendLayout();
            this.m_page3Panel.SuspendLayout();
            this.m_page4Panel.SuspendLayout();
            this.m_page1.SuspendLayout();
            this.m_page2Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_mainPanel.Controls.Add(this.m_ribbonPanel);
            this.m_mainPanel.Controls.Add(this.m_page3Panel);
            this.m_mainPanel.Controls.Add(this.m_page4Panel);
            this.m_mainPanel.Controls.Add(this.m_page1);
            this.m_mainPanel.Controls.Add(this.m_page2Panel);
            resources.ApplyResources(this.m_mainPanel, "m_mainPanel");
            this.m_mainPanel.Name = "m_mainPanel";
            // 
            // m_ribbonPanel
            // 
            this.m_ribbonPanel.BackColor = System.Drawing.Color.Green;
            resources.ApplyResources(this.m_ribbonPanel, "m_ribbonPanel");
            this.m_ribbonPanel.Name = "m_ribbonPanel";
            // 
            // m_page3Panel
            // 
            this.m_page3Panel.Controls.Add(this.m_browseButton);
            this.m_page3Panel.Controls.Add(this.m_page3PathBox);
            this.m_page3Panel.Controls.Add(this.m_page3Textbox);
            resources.ApplyResources(this.m_page3Panel, "m_page3Panel");
            this.m_page3Panel.Name = "m_page3Panel";
            this.m_page3Panel.VisibleChanged += new System.EventHandler(this.OnPage3VisibleChanged);
            // 
            // m_browseButton
            // 
            resources.ApplyResources(this.m_browseButton, "m_browseButton");
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.UseVisualStyleBackColor = true;
            this.m_browseButton.Click += new System.EventHandler(this.m_browseButton_Click);
            // 
            // m_page3PathBox
            // 
            resources.ApplyResources(this.m_page3PathBox, "m_page3PathBox");
            this.m_page3PathBox.Name = "m_page3PathBox";
            this.m_page3PathBox.TextChanged += new System.EventHandler(this.m_page3PathBox_TextChanged);
            // 
            // m_page3Textbox
            // 
            this.m_page3Textbox.BackColor = System.Drawing.SystemColors.Control;
            this.m_page3Textbox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_page3Textbox.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.m_page3Textbox, "m_page3Textbox");
            this.m_page3Textbox.Name = "m_page3Textbox";
            this.m_page3Textbox.ReadOnly = true;
            this.m_page3Textbox.TabStop = false;
            // 
            // m_page4Panel
            // 
            this.m_page4Panel.Controls.Add(this.m_outputBox);
            this.m_page4Panel.Controls.Add(this.m_page4Path);
            this.m_page4Panel.Controls.Add(this.m_page4Text);
            resources.ApplyResources(this.m_page4Panel, "m_page4Panel");
            this.m_page4Panel.Name = "m_page4Panel";
            this.m_page4Panel.VisibleChanged += new System.EventHandler(this.OnPage4VisibleChanged);
            // 
            // m_outputBox
            // 
            this.m_outputBox.BackColor = System.Drawing.SystemColors.Control;
            this.m_outputBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_outputBox.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.m_outputBox, "m_outputBox");
            this.m_outputBox.Name = "m_outputBox";
            this.m_outputBox.TabStop = false;
            // 
            // m_page4Path
            // 
            this.m_page4Path.BackColor = System.Drawing.SystemColors.Control;
            this.m_page4Path.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_page4Path.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.m_page4Path, "m_page4Path");
            this.m_page4Path.Name = "m_page4Path";
            this.m_page4Path.ReadOnly = true;
            this.m_page4Path.TabStop = false;
            // 
            // m_page4Text
            // 
            this.m_page4Text.BackColor = System.Drawing.SystemColors.Control;
            this.m_page4Text.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_page4Text, "m_page4Text");
            this.m_page4Text.Name = "m_page4Text";
            this.m_page4Text.ReadOnly = true;
            this.m_page4Text.TabStop = false;
            // 
            // m_page1
            // 
            this.m_page1.Controls.Add(this.richTextBox1);
            this.m_page1.Controls.Add(this.richTextBox4);
            this.m_page1.Controls.Add(this.richTextBox2);
            this.m_page1.Controls.Add(this.richTextBox3);
            resources.ApplyResources(this.m_page1, "m_page1");
            this.m_page1.Name = "m_page1";
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.richTextBox1, "richTextBox1");
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.TabStop = false;
            // 
            // richTextBox4
            // 
            this.richTextBox4.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox4.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox4.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.richTextBox4, "richTextBox4");
            this.richTextBox4.Name = "richTextBox4";
            this.richTextBox4.ReadOnly = true;
            this.richTextBox4.TabStop = false;
            // 
            // richTextBox2
            // 
            this.richTextBox2.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox2.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.richTextBox2, "richTextBox2");
            this.richTextBox2.Name = "richTextBox2";
            this.richTextBox2.ReadOnly = true;
            this.richTextBox2.TabStop = false;
            // 
            // richTextBox3
            // 
            this.richTextBox3.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBox3.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox3.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.richTextBox3, "richTextBox3");
            this.richTextBox3.Name = "richTextBox3";
            this.richTextBox3.ReadOnly = true;
            this.richTextBox3.TabStop = false;
            // 
            // m_page2Panel
            // 
            this.m_page2Panel.Controls.Add(this.m_restoreRadioButton);
            this.m_page2Panel.Controls.Add(this.m_backupRadioButton);
            this.m_page2Panel.Controls.Add(this.label1);
            resources.ApplyResources(this.m_page2Panel, "m_page2Panel");
            this.m_page2Panel.Name = "m_page2Panel";
            // 
            // m_restoreRadioButton
            // 
            resources.ApplyResources(this.m_restoreRadioButton, "m_restoreRadioButton");
            this.m_restoreRadioButton.Name = "m_restoreRadioButton";
            this.m_restoreRadioButton.UseVisualStyleBackColor = true;
            this.m_restoreRadioButton.CheckedChanged += new System.EventHandler(this.m_restoreRadioButton_CheckedChanged);
            // 
            // m_backupRadioButton
            // 
            resources.ApplyResources(this.m_backupRadioButton, "m_backupRadioButton");
            this.m_backupRadioButton.Checked = true;
            this.m_backupRadioButton.Name = "m_backupRadioButton";
            this.m_backupRadioButton.TabStop = true;
            this.m_backupRadioButton.UseVisualStyleBackColor = true;
            this.m_backupRadioButton.CheckedChanged += new System.EventHandler(this.m_backupRadioButton_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_backButton
            // 
            resources.ApplyResources(this.m_backButton, "m_backButton");
            this.m_backButton.Name = "m_backButton";
            this.m_backButton.UseVisualStyleBackColor = true;
            this.m_backButton.Click += new System.EventHandler(this.m_backButton_Click);
            // 
            // m_nextButton
            // 
            resources.ApplyResources(this.m_nextButton, "m_nextButton");
            this.m_nextButton.Name = "m_nextButton";
            this.m_nextButton.UseVisualStyleBackColor = true;
            this.m_nextButton.Click += new System.EventHandler(this.m_nextButton_Click);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // m_restoreFileDialog
            // 
            this.m_restoreFileDialog.DefaultExt = "bak";
            this.m_restoreFileDialog.FileName = "openFileDialog1";
            resources.ApplyResources(this.m_restoreFileDialog, "m_restoreFileDialog");
            this.m_restoreFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.OnRestoreFileDialogReturned);
            // 
            // m_backupFileDialog
            // 
            this.m_backupFileDialog.DefaultExt = "bak";
            resources.ApplyResources(this.m_backupFileDialog, "m_backupFileDialog");
            this.m_backupFileDialog.FileOk += new System.ComponentModel.CancelEventHandler(this.OnBackupFileDialogReturned);
            // 
            // DialogBackupRestoreAlignData
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_nextButton);
            this.Controls.Add(this.m_backButton);
            this.Controls.Add(this.m_mainPanel);
            this.Name = "DialogBackupRestoreAlignData";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DialogBackupRestoreAlignData_FormClosing);
            this.Load += new System.EventHandler(this.DialogBackupRestoreAlignData_Load);
            this.m_mainPanel.ResumeLayout(false);
            this.m_page3Panel.ResumeLayout(false);
            this.m_page3Panel.PerformLayout();
            this.m_page4Panel.ResumeLayout(false);
            this.m_page4Panel.PerformLayout();
            this.m_page1.ResumeLayout(false);
            this.m_page2Panel.ResumeLayout(false);
            this.m_page2Panel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel m_mainPanel;
        private System.Windows.Forms.Panel m_ribbonPanel;
        private System.Windows.Forms.Button m_backButton;
        private System.Windows.Forms.Button m_nextButton;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.RichTextBox richTextBox4;
        private System.Windows.Forms.RichTextBox richTextBox3;
        private System.Windows.Forms.RichTextBox richTextBox2;
        private System.Windows.Forms.Panel m_page1;
        private System.Windows.Forms.Panel m_page3Panel;
        private System.Windows.Forms.Panel m_page2Panel;
        private System.Windows.Forms.Panel m_page4Panel;
        private System.Windows.Forms.RadioButton m_backupRadioButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton m_restoreRadioButton;
        private System.Windows.Forms.RichTextBox m_page3Textbox;
        private System.Windows.Forms.Button m_browseButton;
        private System.Windows.Forms.TextBox m_page3PathBox;
        private System.Windows.Forms.TextBox m_page4Text;
        private System.Windows.Forms.OpenFileDialog m_restoreFileDialog;
        private System.Windows.Forms.SaveFileDialog m_backupFileDialog;
        private System.Windows.Forms.RichTextBox m_page4Path;
        private System.Windows.Forms.RichTextBox m_outputBox;
        private System.Windows.Forms.RichTextBox richTextBox1;


    }
}
