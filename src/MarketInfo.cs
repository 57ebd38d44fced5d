using System;
using System.Windows.Forms;
using MELNOTOR.Log;

namespace SysFrame
{
    /// <summary>
    /// 市场信息窗口
    /// </summary>
    public class MarketInfo : Form
    {
        private WebBrowser webBrowser;
        private Uri url;

        public MarketInfo(Uri url)
        {
            this.url = url;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // webBrowser
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Name = "webBrowser";
            // MarketInfo
            this.ClientSize = new System.Drawing.Size(640, 480);
            this.Controls.Add(this.webBrowser);
            this.Name = "MarketInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "市场信息";
            this.Load += new System.EventHandler(this.MarketInfo_Load);
            this.ResumeLayout(false);
        }

        private void MarketInfo_Load(object sender, EventArgs e)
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
    }
}
