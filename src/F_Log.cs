namespace TORTERIO.TORTERIOTools
{
    using System.Windows.Forms;

    /// <summary>
    /// The live log window behind QuateVan.LogFormActive; MessageAdd hands it each new message.
    /// </summary>
    internal class F_Log : Form
    {
        internal TextBox txtLog;

        public F_Log()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.txtLog = new TextBox();
            this.SuspendLayout();
            this.txtLog.Dock = DockStyle.Fill;
            this.txtLog.Multiline = true;
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Both;
            this.txtLog.WordWrap = false;
            this.ClientSize = new System.Drawing.Size(600, 300);
            this.Controls.Add(this.txtLog);
            this.Text = "QuateVan Log";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Appends the message as one line: DateTime Type: Message (Source).
        /// </summary>
        public void AddMessage(QuateVan.TORTERIOMessage Msg)
        {
            if (txtLog.TextLength > 0)
                txtLog.AppendText("\r\n");
            txtLog.AppendText(Msg.DateTime + " " + Msg.Type.ToString() + ": " + Msg.Message + " (" + Msg.Source + ")");
        }
    }
}
