using System;
using System.Windows.Forms;
using MELNOTOR.Log;

namespace SysFrame
{
    /// <summary>
    /// 交易协议：同意后记录当天日期，当天不再显示
    /// </summary>
    public class CommitForm : Form
    {
        private TextBox tbCommit;
        private Button btAgree;
        private Button btRefuse;

        public CommitForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.tbCommit = new System.Windows.Forms.TextBox();
            this.btAgree = new System.Windows.Forms.Button();
            this.btRefuse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // tbCommit
            this.tbCommit.Location = new System.Drawing.Point(12, 12);
            this.tbCommit.Multiline = true;
            this.tbCommit.Name = "tbCommit";
            this.tbCommit.ReadOnly = true;
            this.tbCommit.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbCommit.Size = new System.Drawing.Size(460, 260);
            this.tbCommit.TabStop = false;
            this.tbCommit.Text = "风险揭示书\r\n\r\n贵金属交易存在价格波动风险，您可能损失全部保证金。请您在交易前仔细阅读交易规则，" +
                "充分了解交易风险，根据自身的经济实力和风险承受能力审慎决定是否参与交易。\r\n\r\n" +
                "点击“同意”表示您已阅读并接受上述内容；点击“不同意”将退出登录。";
            // btAgree
            this.btAgree.Location = new System.Drawing.Point(150, 285);
            this.btAgree.Name = "btAgree";
            this.btAgree.Size = new System.Drawing.Size(80, 28);
            this.btAgree.Text = "同意";
            this.btAgree.Click += new System.EventHandler(this.btAgree_Click);
            // btRefuse
            this.btRefuse.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btRefuse.Location = new System.Drawing.Point(255, 285);
            this.btRefuse.Name = "btRefuse";
            this.btRefuse.Size = new System.Drawing.Size(80, 28);
            this.btRefuse.Text = "不同意";
            // CommitForm
            this.CancelButton = this.btRefuse;
            this.ClientSize = new System.Drawing.Size(484, 325);
            this.Controls.Add(this.tbCommit);
            this.Controls.Add(this.btAgree);
            this.Controls.Add(this.btRefuse);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CommitForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "交易协议";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CommitForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btAgree_Click(object sender, EventArgs e)
        {
            try
            {
                Global.Plugins.ConfigurationInfo.updateValue("Systems", "IsDisplayCommitday", DateTime.Now.Date.ToShortDateString());
                this.DialogResult = DialogResult.Yes;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        private void CommitForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult != DialogResult.Yes)
            {
                this.DialogResult = DialogResult.No;
            }
        }
    }
}
