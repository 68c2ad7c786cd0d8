/*
 * A dialog that lists a caller-supplied list of messages. Each message becomes a row of ID, Type,
 * Message, Source and DateTime, and the message object is kept in the row's Tag so that selecting
 * a row copies its MessageLong into the read-only detail box. With grouping on, a sixth Count
 * column appears and repeats are folded into the first row that has the same key. OK is both the
 * accept and the cancel button, so Enter and Escape close the form too.
 */
namespace TORTERIO.TORTERIOTools
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// The QuateVan dialog opened by QuateVan.MessagesShow: one row per message, or per Type and
    /// Message with a Count when GroupSameMessages is set; the selected row's MessageLong shows
    /// below the list.
    /// </summary>
    public class F_MessagesMain : Form
    {
        internal ListView lvMessages;
        internal TextBox txtDetail;
        internal Button btnOK;

        public F_MessagesMain(List<QuateVan.TORTERIOMessage> MessageList, bool GroupSameMessages)
        {
            InitializeComponent();
            lvMessages.Columns.Add("ID", 50);
            lvMessages.Columns.Add("Type", 120);
            lvMessages.Columns.Add("Message", 300);
            lvMessages.Columns.Add("Source", 200);
            lvMessages.Columns.Add("DateTime", 100);
            if (GroupSameMessages)
                lvMessages.Columns.Add("Count", 50);
            var Groups = new Dictionary<string, ListViewItem>();
            foreach (QuateVan.TORTERIOMessage msg in MessageList)
            {
                // Source and ID are not part of the key, so equal texts from different sources
                // merge, and the row keeps the first message's ID, Source and Tag; the NUL
                // separator keeps type and text apart.
                string GroupKey = msg.Type.ToString() + "\0" + msg.Message;
                if (GroupSameMessages && Groups.ContainsKey(GroupKey))
                {
                    // SubItems[5] is the Count column; the key only exists when grouping, so this
                    // branch never runs otherwise. Three "same" messages give 1, then 2, then 3.
                    ListViewItem.ListViewSubItem CountItem = Groups[GroupKey].SubItems[5];
                    CountItem.Text = (int.Parse(CountItem.Text) + 1).ToString();
                }
                else
                {
                    // The sub-item order must match the columns added above, because the Count at
                    // index 5 relies on it.
                    var Item = new ListViewItem(new string[] { msg.ID.ToString(), msg.Type.ToString(), msg.Message, msg.Source, msg.DateTime });
                    Item.Tag = msg;
                    if (GroupSameMessages)
                    {
                        Item.SubItems.Add("1");
                        Groups.Add(GroupKey, Item);
                    }
                    lvMessages.Items.Add(Item);
                }
            }
        }

        private void InitializeComponent()
        {
            this.lvMessages = new ListView();
            this.txtDetail = new TextBox();
            this.btnOK = new Button();
            this.SuspendLayout();
            this.lvMessages.Dock = DockStyle.Fill;
            this.lvMessages.FullRowSelect = true;
            this.lvMessages.HideSelection = false;
            this.lvMessages.MultiSelect = false;
            this.lvMessages.View = View.Details;
            this.lvMessages.SelectedIndexChanged += new System.EventHandler(this.lvMessages_SelectedIndexChanged);
            this.txtDetail.Dock = DockStyle.Bottom;
            this.txtDetail.Height = 150;
            this.txtDetail.Multiline = true;
            this.txtDetail.ReadOnly = true;
            this.txtDetail.ScrollBars = ScrollBars.Vertical;
            this.btnOK.Dock = DockStyle.Bottom;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(840, 480);
            this.Controls.Add(this.lvMessages);
            this.Controls.Add(this.txtDetail);
            this.Controls.Add(this.btnOK);
            this.Text = "QuateVan";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void lvMessages_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The event also fires when the selection is cleared, so with nothing selected the
            // previous detail text stays.
            if (lvMessages.SelectedItems.Count > 0)
                txtDetail.Text = ((QuateVan.TORTERIOMessage)lvMessages.SelectedItems[0].Tag).MessageLong;
        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
