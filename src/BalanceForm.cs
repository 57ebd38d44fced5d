using System;
using System.Windows.Forms;
using MELNOTOR.Log;

namespace SysFrame
{
    /// <summary>
    /// 结算单：确认后继续登录，拒绝则退出登录
    /// </summary>
    public class BalanceForm : Form
    {
        private WebBrowser webBrowser;
        private Button btConfirm;
        private Button btRefuse;
        private Uri url;

        public Uri Url
        {
            get { return url; }
            set { url = value; }
        }

        public BalanceForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.btConfirm = new System.Windows.Forms.Button();
            this.btRefuse = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // webBrowser
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(600, 400);
            // btConfirm
            this.btConfirm.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btConfirm.Location = new System.Drawing.Point(200, 410);
            this.btConfirm.Name = "btConfirm";
            this.btConfirm.Size = new System.Drawing.Size(90, 28);
            this.btConfirm.Text = "确认结算单";
            // btRefuse
            this.btRefuse.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btRefuse.Location = new System.Drawing.Point(310, 410);
            this.btRefuse.Name = "btRefuse";
            this.btRefuse.Size = new System.Drawing.Size(90, 28);
            this.btRefuse.Text = "拒绝";
            // BalanceForm
            this.CancelButton = this.btRefuse;
            this.ClientSize = new System.Drawing.Size(600, 450);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.btConfirm);
            this.Controls.Add(this.btRefuse);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BalanceForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "结算单";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.BalanceForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BalanceForm_FormClosing);
            this.ResumeLayout(false);
        }

        private void BalanceForm_Load(object sender, EventArgs e)
        {
            try
            {
                webBrowser.Navigate(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        private void BalanceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult != DialogResult.OK)
            {
                this.DialogResult = DialogResult.No;
            }
        }
    }
}
