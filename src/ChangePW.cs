using System;
using System.Windows.Forms;
using PluginInterface;
using MELNOTOR.Log;

namespace SysFrame
{
    /// <summary>
    /// 修改密码：strict 时新密码须 8 位以上，且不能全为数字或全为字母
    /// </summary>
    public class ChangePW : Form
    {
        private IPlugin plugin;
        private bool strict;
        private Label labOldPassword;
        private Label labNewPassword;
        private Label labConfirmPassword;
        private TextBox tbOldPassword;
        private TextBox tbNewPassword;
        private TextBox tbConfirmPassword;
        private Button btOK;
        private Button btCancel;

        public ChangePW(IPlugin plugin, bool strict)
        {
            this.plugin = plugin;
            this.strict = strict;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labOldPassword = new System.Windows.Forms.Label();
            this.labNewPassword = new System.Windows.Forms.Label();
            this.labConfirmPassword = new System.Windows.Forms.Label();
            this.tbOldPassword = new System.Windows.Forms.TextBox();
            this.tbNewPassword = new System.Windows.Forms.TextBox();
            this.tbConfirmPassword = new System.Windows.Forms.TextBox();
            this.btOK = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // labels
            this.labOldPassword.Location = new System.Drawing.Point(20, 23);
            this.labOldPassword.Size = new System.Drawing.Size(80, 20);
            this.labOldPassword.Text = "原密码";
            this.labNewPassword.Location = new System.Drawing.Point(20, 58);
            this.labNewPassword.Size = new System.Drawing.Size(80, 20);
            this.labNewPassword.Text = "新密码";
            this.labConfirmPassword.Location = new System.Drawing.Point(20, 93);
            this.labConfirmPassword.Size = new System.Drawing.Size(80, 20);
            this.labConfirmPassword.Text = "确认新密码";
            // text boxes
            this.tbOldPassword.Location = new System.Drawing.Point(105, 20);
            this.tbOldPassword.Name = "tbOldPassword";
            this.tbOldPassword.PasswordChar = '*';
            this.tbOldPassword.Size = new System.Drawing.Size(160, 21);
            this.tbNewPassword.Location = new System.Drawing.Point(105, 55);
            this.tbNewPassword.Name = "tbNewPassword";
            this.tbNewPassword.PasswordChar = '*';
            this.tbNewPassword.Size = new System.Drawing.Size(160, 21);
            this.tbConfirmPassword.Location = new System.Drawing.Point(105, 90);
            this.tbConfirmPassword.Name = "tbConfirmPassword";
            this.tbConfirmPassword.PasswordChar = '*';
            this.tbConfirmPassword.Size = new System.Drawing.Size(160, 21);
            // btOK
            this.btOK.Location = new System.Drawing.Point(60, 130);
            this.btOK.Name = "btOK";
            this.btOK.Size = new System.Drawing.Size(75, 25);
            this.btOK.Text = "确定";
            this.btOK.Click += new System.EventHandler(this.btOK_Click);
            // btCancel
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btCancel.Location = new System.Drawing.Point(160, 130);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 25);
            this.btCancel.Text = "取消";
            // ChangePW
            this.AcceptButton = this.btOK;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(290, 170);
            this.Controls.Add(this.labOldPassword);
            this.Controls.Add(this.labNewPassword);
            this.Controls.Add(this.labConfirmPassword);
            this.Controls.Add(this.tbOldPassword);
            this.Controls.Add(this.tbNewPassword);
            this.Controls.Add(this.tbConfirmPassword);
            this.Controls.Add(this.btOK);
            this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChangePW";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "修改密码";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ChangePW_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// 检查新密码，不合要求时返回提示
        /// </summary>
        private static string CheckNewPassword(string oldPassword, string newPassword, string confirmPassword, bool strict)
        {
            if (oldPassword.Length == 0 || newPassword.Length == 0 || confirmPassword.Length == 0)
                return "请输入原密码、新密码和确认新密码！";
            if (newPassword != confirmPassword)
                return "两次输入的新密码不一致！";
            if (strict && newPassword.Length < 8)
                return "新密码长度不够，请修改密码为8位以上，以数字和字母组合的密码！";
            if (strict && (LoginForm.IsNumeric(newPassword) || LoginForm.IsAlphabet(newPassword)))
                return "新密码过于简单，请修改密码为8位以上，以数字和字母组合的密码！";
            return null;
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            try
            {
                string warning = CheckNewPassword(tbOldPassword.Text, tbNewPassword.Text, tbConfirmPassword.Text, strict);
                if (warning != null)
                {
                    MessageBox.Show(warning, "修改密码", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                string message = string.Empty;
                if (!plugin.ChangePassword(tbOldPassword.Text, tbNewPassword.Text, ref message))
                {
                    MessageBox.Show(message, "修改密码", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                Global.Plugins.SysLogonInfo.Password = tbNewPassword.Text;
                Global.Plugins.SysLogonInfo.ChgPWD = "0";
                MessageBox.Show(message, "修改密码", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        private void ChangePW_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.DialogResult != DialogResult.OK)
            {
                this.DialogResult = DialogResult.No;
            }
        }
    }
}
