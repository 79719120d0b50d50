using System;
using System.Drawing;
using System.Windows.Forms;

namespace BackupRestoreAlignDataWizard
{
    /// <summary>
    /// Query the user.  Display a message to the user and also
    /// ask a question.  The user can respond by clicking one of
    /// two buttons - one to abort the other to continue.  Typically
    /// when you query the user you wish the user to stop his current task
    /// and take a specific action, hence waiting for a mouse click
    /// </summary>
    public class QueryUser : Form
    {
        /// <summary>
        /// Created in the constructor but not read anywhere in this class.
        /// </summary>
        private object m_responseMonitor;

        #region Form Init

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button m_abort;
        private System.Windows.Forms.Button m_continueButton;
        private RichTextBox m_message;
        private RichTextBox m_query;
        #endregion Form Init

        /// <summary>
        /// The message to display to the user
        /// </summary>
        public string Message
        {
            // Message and Query write straight to the text boxes, so they can be set before
            // ShowDialog.
            get { return m_message.Text; }
            set { m_message.Text = value; }
        }

        /// <summary>
        /// The query to the user
        /// </summary>
        public string Query
        {
            get { return m_query.Text; }
            set { m_query.Text = value; }
        }
 
        /// <summary>
        /// Constructor
        /// </summary>
        public QueryUser()
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // Initialize objects
            m_responseMonitor = new object();
        }

        /// <summary>
        /// User clicked the abort button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_abort_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it and returns Cancel from ShowDialog.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// User clicked the continue button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_continueButton_Click(object sender, EventArgs e)
        {
            // Returns OK from ShowDialog; callers treat OK as continue and Cancel as abort.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                // components may stay null since the designer code never assigns it.
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QueryUser));
            this.m_abort = new System.Windows.Forms.Button();
            this.m_continueButton = new System.Windows.Forms.Button();
            this.m_message = new System.Windows.Forms.RichTextBox();
            this.m_query = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // m_abort
            // 
            resources.ApplyResources(this.m_abort, "m_abort");
            this.m_abort.Name = "m_abort";
            this.m_abort.UseVisualStyleBackColor = true;
            this.m_abort.Click += new System.EventHandler(this.m_abort_Click);
            // 
            // m_continueButton
            // 
            resources.ApplyResources(this.m_continueButton, "m_continueButton");
            this.m_continueButton.Name = "m_continueButton";
            this.m_continueButton.UseVisualStyleBackColor = true;
            this.m_continueButton.Click += new System.EventHandler(this.m_continueButton_Click);
            // 
            // m_message
            // 
            this.m_message.BackColor = System.Drawing.SystemColors.Control;
            this.m_message.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_message, "m_message");
            this.m_message.Name = "m_message";
            this.m_message.TabStop = false;
            // 
            // m_query
            // 
            this.m_query.BackColor = System.Drawing.SystemColors.Control;
            this.m_query.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.m_query, "m_query");
            this.m_query.Name = "m_query";
            this.m_query.TabStop = false;
            // 
            // QueryUser
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_query);
            this.Controls.Add(this.m_message);
            this.Controls.Add(this.m_abort);
            this.Controls.Add(this.m_continueButton);
            this.Name = "QueryUser";
            this.ResumeLayout(false);

        }
        #endregion

    }
}
