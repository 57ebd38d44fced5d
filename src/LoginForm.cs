/*
 * Shows the login window, which takes an account, a password and a four-digit picture verification
 * code. It checks those fields on the UI thread, then runs the logon through a plugin on a
 * thread-pool thread and reports the outcome by setting DialogResult. There are three ways to
 * start it: command-line arguments (credentials decrypted in the constructor and logged on
 * automatically in Load), a normal plugin login, or an agency login that hides the code,
 * environment and server controls. Load has to run before any worker thread calls back, because it
 * creates the enableControls delegate, resolves myPlugin and fills the server list that the
 * background TCP latency probe updates. Worker threads touch controls only through Invoke, after
 * WaitForHandle. The remembered username is kept in a small binary file whose characters are
 * shifted by encode and decode.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DIYForm;
using Org.Mentalis.Network.ProxySocket;
using PluginInterface;
using SysFrame.util;
using SysFrame.Types;
using ToolsLibrary.util;
using MELNOTOR.Log;

namespace SysFrame
{
    /// <summary>
    /// 登录窗口
    /// </summary>
    public class LoginForm : Form
    {
        #region 初始化控件,变量
        private const double labUsernameX = 0.04377104341983795;
        private const double labUsernameY = 0.30102041363716125;
        private const double labUsernameCX = 0.04377104341983795;
        private const double labUsernameCY = 0.07142857462167740;

        private const double labPasswordX = 0.04377104341983795;
        private const double labPasswordY = 0.4591836631298065;
        private const double labPasswordCX = 0.2390572428703308;
        private const double labPasswordCY = 0.07142857462167740;

        private const double lbVerifyCodeX = 0.04377104341983795;
        private const double lbVerifyCodeY = 0.6071428656578064;
        private const double lbVerifyCodeCX = 0.20202019810676575;
        private const double lbVerifyCodeCY = 0.07142857462167740;

        //controls
        private const double usernameX = 0.31986531615257263;
        private const double usernameY = 0.2908163368701935;
        private const double usernameCX = 0.37037035822868347;
        private const double usernameCY = 0.10714285820722580;

        private const double passwordX = 0.31986531615257263;
        private const double passwordY = 0.44897958636283875;
        private const double passwordCX = 0.37162160873413086;
        private const double passwordCY = 0.10714285820722580;

        private const double tbVerifyCodeX = 0.31986531615257263;
        private const double tbVerifyCodeY = 0.6020408272743225;
        private const double tbVerifyCodeCX = 0.37037035822868347;
        private const double tbVerifyCodeCY = 0.10714285820722580;

        private const double buttonLoginX = 0.16161616146564484;
        private const double buttonLoginY = 0.7806122303009033;
        private const double buttonLoginCX = 0.17845118045806885;
        private const double buttonLoginCY = 0.09693877398967743;

        private const double buttonExitX = 0.4377104341983795;
        private const double buttonExitY = 0.7806122303009033;
        private const double buttonExitCX = 0.17845118045806885;
        private const double buttonExitCY = 0.09693877398967743;

        private const double userMemoryX = 0.744107723236084;
        private const double userMemoryY = 0.27551019191741943;
        private const double userMemoryCX = 0.24242424964904785;
        private const double userMemoryCY = 0.08163265138864517;

        private const double userProtectX = 0.744107723236084;
        private const double userProtectY = 0.37244898080825806;
        private const double userProtectCX = 0.24242424964904785;
        private const double userProtectCY = 0.08163265138864517;

        private const double pbVerifyCodeX = 0.7138047218322754;
        private const double pbVerifyCodeY = 0.5867347121238708;

        private const double loadingCircle1X = 0.8518518805503845;
        private const double loadingCircle1Y = 0.015306122601032257;

        private const double btSetNetWorkX = 0.7138047218322754;
        private const double btSetNetWorkY = 0.7806122303009033;
        private const double btSetNetWorkCX = 0.17845118045806885;
        private const double btSetNetWorkCY = 0.09693877398967743;

        /// <summary>
        /// Used both to generate the code and as tbVerifyCode.MaxLength, so the user cannot type
        /// more digits than the code holds. CreateImage makes the picture 21 pixels wide per digit,
        /// so 4 gives an 84 by 28 bitmap.
        /// </summary>
        private const int CODELENGTH = 4;//验证码位数

        private string _EnvironmentKey = "DefaultEnvironment";
        /// <summary>
        /// Stays true until LoginForm_Load finishes. While it is true,
        /// cbEnvrionment_SelectedIndexChanged ignores selection changes. That way the constructor's
        /// InitEnvironment and BindEnvironment can set SelectedIndex without writing the
        /// configuration or reinitializing the plugin.
        /// </summary>
        private bool _IsFirstLoad = true;

        public delegate void EventFrameLogOut();
        private EventFrameLogOut _EventFrameLogOut;

        /// <summary>
        /// Stores the callback in _EventFrameLogOut and replaces any earlier one; passing null
        /// clears it.
        /// </summary>
        public void SetFrameLogOut(EventFrameLogOut eventFrameLogOut){
        	this._EventFrameLogOut = eventFrameLogOut;
        }

        #region UI
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonExit;


        /// <summary>
        /// 确认登陆按钮
        /// </summary>
        private System.Windows.Forms.Button buttonLogin;

        /// <summary>
        /// 密码输入框
        /// </summary>
        private TextBox password;

        /// <summary>
        /// 用户名输入框
        /// </summary>
        private TextBox username;

        /// <summary>
        /// 密码Label
        /// </summary>
        private System.Windows.Forms.Label labPassword;

        /// <summary>
        /// 用户名label
        /// </summary>
        private System.Windows.Forms.Label labUsername;

        /// <summary>
        /// 保持密码选择按钮
        /// </summary>
        private System.Windows.Forms.CheckBox userProtect;

        /// <summary>
        /// 记忆用户名选择按钮
        /// </summary>
        private System.Windows.Forms.CheckBox userMemory;


        /// <summary>
        /// 验证图片显示框
        /// </summary>
        private System.Windows.Forms.PictureBox pbVerifyCode;

        /// <summary>
        /// 验证码输入框
        /// </summary>
        private System.Windows.Forms.TextBox tbVerifyCode;

        /// <summary>
        /// 验证码标签
        /// </summary>
        private System.Windows.Forms.Label lbVerifyCode;

        /// <summary>
        /// 等待转动
        /// </summary>
        ToolsLibrary.LoadingCircle loadingCircle1;

        /// <summary>
        /// 网络配置
        /// </summary>
        private Button btSetNetWork;

        /// <summary>
        /// 验证码验证字符
        /// </summary>
        private string randomCode = "";
        private System.Windows.Forms.ComboBox cbEnvrionment;
        private System.Windows.Forms.Label labEnvrionment;
        private System.Windows.Forms.Label labelTitleSpeed;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Button btTestSpeed;
        private System.Windows.Forms.ListBox listBoxServerSpeed;
        private System.Windows.Forms.PictureBox pictureBoxClose;

        #endregion
        #endregion

        #region 变量
        /// <summary>
        /// Holds the account decrypted from the command line. Load logs on automatically when both
        /// this and pword are non-empty, and Connect falls back to them when the text boxes are
        /// blank.
        /// </summary>
        private string uname = string.Empty;

        public string UserName
        {
            get{
                return uname;
            }

            set
            {
                this.uname = value;
            }
        }

        /// <summary>
        /// Holds the password decrypted from the command line; it is paired with uname in Load's
        /// auto-login test and in Connect's choice of credentials.
        /// </summary>
        private string pword = string.Empty;

        public string PassWord
        {
            get{
                return pword;
            }

            set
            {
                this.pword = value;
            }
        }
        #endregion

        #region 包含的插件引用

        /// <summary>
        /// Set only by the command-line constructor. Together with a non-null Args, it makes
        /// Connect open the main Frame itself after a successful logon.
        /// </summary>
        private bool firstRun = false;

        private string[] Args;
        private bool isUpdata = false;

        /// <summary>
        /// 成功升级返回true
        /// </summary>
        public bool IsUpdata
        {
            get { return isUpdata; }
        }

        /// <summary>
        /// Read once, when the field is initialized, which is before any constructor body runs.
        /// Connect, SetControlText, BindEnvironment and the server code all read keys from this
        /// "Systems" section.
        /// </summary>
        Hashtable htConfig = Global.Plugins.ConfigurationInfo.getSection("Systems");

        bool bpasswordflag = true;

        /// <summary>
        /// The plugin that performs Logon or AgencyLogon. The plugin constructors set it, but
        /// getDefaultPlugin in Load overwrites it whenever an enabled plugin named "Trade" is
        /// found. After the command-line constructor it stays null until that lookup runs.
        /// </summary>
        PluginInterface.IPlugin myPlugin;

        PluginInterface.IPlugin ServerInfoPlugin;


        /// <summary>
        /// Agency mode has no verification code, server list or environment choice. It uses
        /// agencyUserNameFile for memory and runs AgencyConnect instead of Connect.
        /// </summary>
        private bool _IsAgency = false;

        #endregion

        #region 构造函数
        /// <summary>
        /// Command-line constructor. It skips InitEnvironment and BindEnvironment, so the
        /// environment combo box stays empty on this path.
        /// </summary>
        public LoginForm(string[] args)
        {
            firstRun = true;
            this.Args = args;


            // Both the account and the password are needed. With fewer than two arguments,
            // UserName and PassWord stay empty and Load does not log on automatically.
            if(this.Args.Length > 1)
            {
                this.UserName = SysFrame.util.EncryptDESString.DecryptDES(this.Args[0],"encodeid");
                this.PassWord = SysFrame.util.EncryptDESString.DecryptDES(this.Args[1],"encodepw");
            }
            // The designer controls must exist before updatePic, because CreateImage assigns
            // pbVerifyCode.Image.
            InitializeComponent();

            updatePic();
        }

        /// <summary>
        /// Normal plugin login; delegates to the two-argument constructor with agency mode off.
        /// </summary>
        public LoginForm(IPlugin plugin) : this(plugin, false)
        {
        }

        /// <summary>
        /// Plugin constructor. The environment list is filled and bound before myPlugin is
        /// assigned, so BindEnvironment's own myPlugin.Initialize call finds null and is skipped
        /// here. Only agency mode initializes the plugin explicitly below.
        /// </summary>
        public LoginForm(IPlugin plugin, bool isAgencyLogin)
        {
            InitializeComponent();

            #region initPlugins from Sserver
            // InitEnvironment fills the items and selects the first one, then BindEnvironment
            // switches to the configured key. Both run while _IsFirstLoad is true, so the
            // selection handler stays inactive.
            InitEnvironment();
            BindEnvironment();
            #endregion
            updatePic();

            // myPlugin is assigned after BindEnvironment; getDefaultPlugin in Load may still
            // replace it with the "Trade" plugin.
            this.myPlugin = plugin;

            _IsAgency = isAgencyLogin;
            if (_IsAgency)
            {
                this.myPlugin.Initialize();
            }
        }

        /// <summary>
        /// Replaces randomCode and the picture together, so any code the user typed earlier stops
        /// matching. Connect and AgencyConnect call this from worker threads after a failed logon.
        /// </summary>
        private void updatePic()
        {
            //登录线程中调用时，在窗口线程上生成验证码图片
            if (InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the method, and the re-entered call
                // then sees InvokeRequired as false.
                Invoke(new MethodInvoker(updatePic));
                return;
            }
            // Exceptions from generation or drawing are shown and logged, and never propagate to
            // the caller.
            try
            {
                //生成随机验证码

                randomCode = CreateRandomCode(CODELENGTH);

                //创建图片
                CreateImage(randomCode);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }



        #endregion

        #region 窗体设计器生成的代码
        /// <summary>
        /// Disposes the designer container's components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls. Positions, sizes and many texts come from the resource file through
        /// ApplyResources. The handlers wired here are the form's only entry points: login, exit,
        /// picture refresh, memory checkboxes, environment change, speed test, dragging and close.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            this.userProtect = new System.Windows.Forms.CheckBox();
            this.userMemory = new System.Windows.Forms.CheckBox();
            this.labUsername = new System.Windows.Forms.Label();
            this.labPassword = new System.Windows.Forms.Label();
            this.buttonExit = new System.Windows.Forms.Button();
            this.username = new System.Windows.Forms.TextBox();
            this.buttonLogin = new System.Windows.Forms.Button();
            this.password = new System.Windows.Forms.TextBox();
            this.pbVerifyCode = new System.Windows.Forms.PictureBox();
            this.tbVerifyCode = new System.Windows.Forms.TextBox();
            this.lbVerifyCode = new System.Windows.Forms.Label();
            this.btSetNetWork = new System.Windows.Forms.Button();
            this.loadingCircle1 = new ToolsLibrary.LoadingCircle();
            this.cbEnvrionment = new System.Windows.Forms.ComboBox();
            this.labEnvrionment = new System.Windows.Forms.Label();
            this.labelTitleSpeed = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.btTestSpeed = new System.Windows.Forms.Button();
            this.listBoxServerSpeed = new System.Windows.Forms.ListBox();
            this.pictureBoxClose = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbVerifyCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxClose)).BeginInit();
            this.SuspendLayout();
            // userProtect
            resources.ApplyResources(this.userProtect, "userProtect");
            this.userProtect.BackColor = System.Drawing.Color.Transparent;
            this.userProtect.ForeColor = System.Drawing.SystemColors.Highlight;
            this.userProtect.Name = "userProtect";
            this.userProtect.UseVisualStyleBackColor = false;
            this.userProtect.CheckedChanged += new System.EventHandler(this.userProtect_CheckedChanged);
            // userMemory
            resources.ApplyResources(this.userMemory, "userMemory");
            this.userMemory.BackColor = System.Drawing.Color.Transparent;
            this.userMemory.Checked = true;
            this.userMemory.CheckState = System.Windows.Forms.CheckState.Checked;
            this.userMemory.ForeColor = System.Drawing.SystemColors.Highlight;
            this.userMemory.Name = "userMemory";
            this.userMemory.UseVisualStyleBackColor = false;
            this.userMemory.Click += new System.EventHandler(this.userMemory_Click);
            // labUsername
            resources.ApplyResources(this.labUsername, "labUsername");
            this.labUsername.BackColor = System.Drawing.Color.Transparent;
            this.labUsername.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labUsername.Name = "labUsername";
            // labPassword
            resources.ApplyResources(this.labPassword, "labPassword");
            this.labPassword.BackColor = System.Drawing.Color.Transparent;
            this.labPassword.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labPassword.Name = "labPassword";
            // buttonExit
            this.buttonExit.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            resources.ApplyResources(this.buttonExit, "buttonExit");
            this.buttonExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonExit.FlatAppearance.BorderSize = 0;
            this.buttonExit.ForeColor = System.Drawing.Color.White;
            this.buttonExit.Name = "buttonExit";
            this.buttonExit.UseVisualStyleBackColor = false;
            this.buttonExit.Click += new System.EventHandler(this.buttonExit_Click);
            // username
            resources.ApplyResources(this.username, "username");
            this.username.Name = "username";
            this.username.Tag = "false";
            this.username.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.username_KeyPress);
            // buttonLogin
            this.buttonLogin.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            resources.ApplyResources(this.buttonLogin, "buttonLogin");
            this.buttonLogin.FlatAppearance.BorderSize = 0;
            this.buttonLogin.ForeColor = System.Drawing.Color.White;
            this.buttonLogin.Name = "buttonLogin";
            this.buttonLogin.UseVisualStyleBackColor = false;
            this.buttonLogin.Click += new System.EventHandler(this.buttonLogin_Click);
            // password
            resources.ApplyResources(this.password, "password");
            this.password.Name = "password";
            this.password.Tag = "false";
            // pbVerifyCode
            resources.ApplyResources(this.pbVerifyCode, "pbVerifyCode");
            this.pbVerifyCode.Name = "pbVerifyCode";
            this.pbVerifyCode.TabStop = false;
            this.pbVerifyCode.Click += new System.EventHandler(this.pbVerifyCode_Click);
            // tbVerifyCode
            resources.ApplyResources(this.tbVerifyCode, "tbVerifyCode");
            this.tbVerifyCode.Name = "tbVerifyCode";
            this.tbVerifyCode.Tag = "false";
            this.tbVerifyCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbVerifyCode_KeyPress);
            // lbVerifyCode
            resources.ApplyResources(this.lbVerifyCode, "lbVerifyCode");
            this.lbVerifyCode.BackColor = System.Drawing.Color.Transparent;
            this.lbVerifyCode.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lbVerifyCode.Name = "lbVerifyCode";
            // btSetNetWork
            this.btSetNetWork.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            resources.ApplyResources(this.btSetNetWork, "btSetNetWork");
            this.btSetNetWork.ForeColor = System.Drawing.Color.White;
            this.btSetNetWork.Name = "btSetNetWork";
            this.btSetNetWork.UseVisualStyleBackColor = false;
            this.btSetNetWork.Click += new System.EventHandler(this.btSetNetWork_Click);
            // loadingCircle1
            this.loadingCircle1.Active = false;
            this.loadingCircle1.BackColor = System.Drawing.Color.Transparent;
            this.loadingCircle1.Color = System.Drawing.Color.DarkOrange;
            this.loadingCircle1.InnerCircleRadius = 5;
            resources.ApplyResources(this.loadingCircle1, "loadingCircle1");
            this.loadingCircle1.Name = "loadingCircle1";
            this.loadingCircle1.NumberSpoke = 12;
            this.loadingCircle1.OuterCircleRadius = 11;
            this.loadingCircle1.RotationSpeed = 100;
            this.loadingCircle1.SpokeThickness = 2;
            this.loadingCircle1.StylePreset = ToolsLibrary.LoadingCircle.StylePresets.MacOSX;
            // cbEnvrionment
            this.cbEnvrionment.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbEnvrionment, "cbEnvrionment");
            this.cbEnvrionment.FormattingEnabled = true;
            this.cbEnvrionment.Name = "cbEnvrionment";
            this.cbEnvrionment.SelectedIndexChanged += new System.EventHandler(this.cbEnvrionment_SelectedIndexChanged);
            // labEnvrionment
            resources.ApplyResources(this.labEnvrionment, "labEnvrionment");
            this.labEnvrionment.BackColor = System.Drawing.Color.Transparent;
            this.labEnvrionment.ForeColor = System.Drawing.SystemColors.Highlight;
            this.labEnvrionment.Name = "labEnvrionment";
            // labelTitleSpeed
            this.labelTitleSpeed.BackColor = System.Drawing.Color.Transparent;
            this.labelTitleSpeed.ForeColor = System.Drawing.SystemColors.Highlight;
            resources.ApplyResources(this.labelTitleSpeed, "labelTitleSpeed");
            this.labelTitleSpeed.Name = "labelTitleSpeed";
            // labelTitle
            this.labelTitle.BackColor = System.Drawing.Color.Transparent;
            this.labelTitle.ForeColor = System.Drawing.SystemColors.Highlight;
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.Name = "labelTitle";
            // btTestSpeed
            this.btTestSpeed.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            resources.ApplyResources(this.btTestSpeed, "btTestSpeed");
            this.btTestSpeed.FlatAppearance.BorderSize = 0;
            this.btTestSpeed.ForeColor = System.Drawing.Color.White;
            this.btTestSpeed.Name = "btTestSpeed";
            this.btTestSpeed.UseVisualStyleBackColor = false;
            this.btTestSpeed.Click += new System.EventHandler(this.btTestSpeed_Click);
            // listBoxServerSpeed
            this.listBoxServerSpeed.BackColor = System.Drawing.Color.AliceBlue;
            this.listBoxServerSpeed.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listBoxServerSpeed.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.listBoxServerSpeed.FormattingEnabled = true;
            resources.ApplyResources(this.listBoxServerSpeed, "listBoxServerSpeed");
            this.listBoxServerSpeed.Items.AddRange(new object[] {
            resources.GetString("listBoxServerSpeed.Items")});
            this.listBoxServerSpeed.Name = "listBoxServerSpeed";
            this.listBoxServerSpeed.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBoxServerSpeed_DrawItem);
            this.listBoxServerSpeed.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.listBoxServerSpeed_MeasureItem);
            // pictureBoxClose
            resources.ApplyResources(this.pictureBoxClose, "pictureBoxClose");
            this.pictureBoxClose.Name = "pictureBoxClose";
            this.pictureBoxClose.TabStop = false;
            this.pictureBoxClose.Click += new System.EventHandler(this.pictureBoxClose_Click);
            this.pictureBoxClose.MouseEnter += new System.EventHandler(this.pictureBoxClose_MouseEnter);
            this.pictureBoxClose.MouseLeave += new System.EventHandler(this.pictureBoxClose_MouseLeave);
            // LoginForm
            this.AcceptButton = this.buttonLogin;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.pictureBoxClose);
            this.Controls.Add(this.labelTitleSpeed);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.btTestSpeed);
            this.Controls.Add(this.listBoxServerSpeed);
            this.Controls.Add(this.username);
            this.Controls.Add(this.tbVerifyCode);
            this.Controls.Add(this.password);
            this.Controls.Add(this.cbEnvrionment);
            this.Controls.Add(this.labEnvrionment);
            this.Controls.Add(this.btSetNetWork);
            this.Controls.Add(this.loadingCircle1);
            this.Controls.Add(this.pbVerifyCode);
            this.Controls.Add(this.userProtect);
            this.Controls.Add(this.lbVerifyCode);
            this.Controls.Add(this.labPassword);
            this.Controls.Add(this.userMemory);
            this.Controls.Add(this.buttonExit);
            this.Controls.Add(this.buttonLogin);
            this.Controls.Add(this.labUsername);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoginForm";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LoginForm_FormClosed);
            this.Load += new System.EventHandler(this.LoginForm_Load);
            this.Shown += new System.EventHandler(this.LoginForm_Shown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LoginForm_MouseDown);
            ((System.ComponentModel.ISupportInitialize)(this.pbVerifyCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxClose)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region 生成验证码
        /// <summary>
        /// 生成随机字符串
        /// </summary>
        /// <param name="length">长度</param>
        /// <returns></returns>
        private string CreateRandomCode(int length)
        {


            // Builds a string of length decimal digits. A length of 0 returns an empty string,
            // which makes CreateImage create a zero-width bitmap.
            int rand;
            char code;
            string randomCode = String.Empty;
            try
            {
                System.Random random = new Random();
                // Each pass appends one digit, so a length of 4 yields strings such as "7031".
                for (int i = 0; i < length; i++)
                {
                    rand = random.Next();
                    // Takes the remainder modulo 10 of a non-negative random int and offsets it
                    // from '0'. For example, Next() returning 1234567 gives 7, which becomes '7'.
                    code = (char)('0' + (char)(rand % 10));
                    randomCode += code.ToString();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
            // Returns whatever was built so far if an exception interrupted the loop.
            return randomCode;
        }

        #region 随机生成验证码图片

        /// <summary>
        /// Draws the code onto a fresh bitmap in this order: background, border, noise dots, then
        /// each character in a random color, font and rotation. It then swaps the bitmap into
        /// pbVerifyCode.
        /// </summary>
        private void CreateImage(string randomCode)
        {
            try
            {
                // random.Next(-45, 45) excludes the upper bound, so each character turns between
                // -45 and 44 degrees.
                int angle_max = 45;//字符旋转的最大角度
                // 21 pixels per character; 4 characters give 84 pixels.
                int imgWidth = randomCode.Length * 21;
                int imgHeight = 28;
                Bitmap image = new Bitmap(imgWidth, imgHeight);
                Graphics g = Graphics.FromImage(image);
                g.Clear(Color.AliceBlue);

                // A pen width of 0 draws a one-pixel line. Width-1 and Height-1 keep the right and
                // bottom edges inside the bitmap.
                using (Pen borderPen = new Pen(Color.Black, 0))
                    g.DrawRectangle(borderPen, 0, 0, image.Width - 1, image.Height - 1);

                g.SmoothingMode = SmoothingMode.AntiAlias;
                Random random = new Random();
                //在背景上加一些噪点
                Pen dotPen = new Pen(Color.LightGray, 0);
                // Draws 50 one-pixel light-gray rectangles at random positions across the whole
                // canvas.
                for (int i = 0; i < 50; i++)
                {
                    int x = random.Next(0, image.Width);
                    int y = random.Next(0, image.Height);
                    g.DrawRectangle(dotPen, x, y, 1, 1);
                }
                dotPen.Dispose();
                //把字符串的每一个字符变成Char数组
                char[] chars = randomCode.ToCharArray();

                // Centering both ways makes each glyph sit around the drawing point instead of
                // hanging from its top-left corner.
                StringFormat format = new StringFormat(StringFormatFlags.NoClip);
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                // colors has 8 entries and fonts has 5, which matches random.Next(8) and
                // random.Next(5) below; changing an array's length needs the matching change
                // there.
                Color[] colors = { Color.Black, Color.Red, Color.DarkBlue, Color.Green, Color.Orange, Color.Brown, Color.DarkCyan, Color.Purple };
                string[] fonts = { "Verdana", "Microsoft Sans Serif", "Comic Sans MS", "Arial", "宋体" };

                for (int i = 0; i < chars.Length; i++)
                {
                    // Color and font are chosen independently for each character.
                    int cindex = random.Next(8);
                    int findex = random.Next(5);

                    Font f = new Font(fonts[findex], 13, FontStyle.Bold);
                    Brush b = new SolidBrush(colors[cindex]);

                    // Each character is placed 16 pixels right and 16 down from the running
                    // origin; 16 down is the vertical middle of the 28-pixel image, give or take
                    // the one-pixel draw offset.
                    Point dot = new Point(16, 16);

                    // The angle is applied about the translated point, so each character turns
                    // around its own center.
                    float angle = random.Next(-angle_max, angle_max);//转动的度数
                    // The translations accumulate because only the rotation is undone afterward.
                    g.TranslateTransform(dot.X, dot.Y);//移动光标到指定位置
                    g.RotateTransform(angle);
                    g.DrawString(chars[i].ToString(), f, b, 1, 1, format);
                    g.RotateTransform(-angle);
                    // The net move per character is (16,16) plus (2,-16), which is 18 pixels right
                    // and back to the top. For four characters, the centers land near x = 17, 35,
                    // 53 and 71 inside the 84-pixel width.
                    g.TranslateTransform(2, -dot.Y);
                    f.Dispose();
                    b.Dispose();
                }
                g.Dispose();
                // The new image is assigned before the old one is disposed, so the PictureBox
                // never points at a disposed image.
                Image oldImage = this.pbVerifyCode.Image;
                this.pbVerifyCode.Image = image;
                if (oldImage != null)
                    oldImage.Dispose();
            }
            catch (System.ArgumentException)
            {
                // Only ArgumentException is handled here, for example from a zero-width Bitmap
                // when the code is empty. Other exceptions reach updatePic's handler.
                MessageBox.Show("创建图片错误。");
                Logger.wirte(MsgType.Error, "创建图片错误。");
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// Clicking the picture draws a new code and invalidates the one shown.
        /// </summary>
        private void pbVerifyCode_Click(object sender, System.EventArgs e)
        {
            updatePic();
        }

        /// <summary>
        /// Loads the plugins folder, then reads nodes.xml. For each root child with a Plugins
        /// attribute it splits the value on ';', skips names that are not found or whose instance
        /// is disabled (logging each), and keeps the last enabled plugin named "Trade" as myPlugin.
        /// Any exception is logged, and myPlugin keeps its previous value.
        /// </summary>
        private void getDefaultPlugin()
        {
            try
            {
                Global.Plugins.FindPlugins("Plugins");
                XmlDocument doc = new XmlDataDocument();
                // With no resolver, Load does not fetch external resources referenced by
                // nodes.xml.
                doc.XmlResolver = null;
                doc.Load("nodes.xml");

                foreach (XmlNode childTreeNode in doc.DocumentElement.ChildNodes)
                {
                    if (childTreeNode.Attributes["Plugins"] != null)
                    {
                        string strPlugins = childTreeNode.Attributes["Plugins"].Value;
                        if (strPlugins.Length > 0)
                        {
                            // Empty pieces, such as from "A;;B", are looked up as empty names and
                            // logged as not found.
                            string[] plugins = strPlugins.Split(';');
                            for (int i = 0; i < plugins.Length; i++)
                            {
                                AvailablePlugin p = Global.Plugins.AvailablePlugins.Find(plugins[i]);
                                if (p == null)
                                {
                                    Logger.wirte(MsgType.Error, "没有找到插件" + plugins[i]);
                                    continue;
                                }
                                if (!p.Instance.IsEnable)
                                {
                                    Logger.wirte(MsgType.Error, "插件不可用" + plugins[i]);
                                    continue;
                                }

                                IPlugin plugin = p.Instance;

                                // Only the exact name "Trade" is taken; for example, "Trade;News"
                                // yields the Trade plugin and ignores News.
                                if (plugin.Name == "Trade")
                                {
                                    myPlugin = plugin;
                                }
                            }
                            if(myPlugin != null && ServerInfoPlugin != null)
                            {
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Logged without a message box; Load then goes on with whatever myPlugin holds.
                Logger.wirte(ex);
            }
        }

        #region 窗体事件 报价

        #region 加载，关闭窗口

        /// <summary>
        /// 窗口加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoginForm_Load(object sender, System.EventArgs e)
        {
            // The order of the steps matters. enableControls must exist before any worker thread
            // invokes it. SetControlText restores the remembered name. getDefaultPlugin must run
            // before serverSpeedDefault, which reads myPlugin's configuration. _IsFirstLoad is
            // cleared only after that, so later environment changes reinitialize the resolved
            // plugin.
            try
            {
                this.Hide();
                // Worker threads call Invoke(enableControls, ...), so this delegate must be set
                // before Connect or AgencyConnect can run.
                enableControls = new BooleanCallback(EnableControls);

                // bpasswordflag only picks which resource string labPassword receives inside
                // SetControlText.
                SetControlText(bpasswordflag);

                getDefaultPlugin();
                CalculationLocation();
                _IsFirstLoad = false;

                // Agency mode skips the server list and the latency probe entirely.
                if (this._IsAgency == false)
                {
                    serverSpeedDefault();
                    serverLoad();
                }

                // True only with command-line credentials, or if both properties were set before
                // Load.
                if(this.UserName != "" && this.PassWord != "")
                {
                    // Sends the account and this window's handle to processes named "NewSysFrame".
                    // A true result means that account is already active there. The current
                    // process is then terminated immediately, which skips normal form shutdown.
                    bool loggedOnElsewhere = WinSendMessage.SendMessageByProcessName("NewSysFrame", this.UserName, this.Handle);

                    // Otherwise Connect runs synchronously on the UI thread; its Invoke calls then
                    // execute directly because no marshaling is needed.
                    if (loggedOnElsewhere)
                        Process.GetCurrentProcess().Kill();
                    else
                        this.Connect(null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        #region 环境变量处理

        /// <summary>
        /// Selects the environment named by CurEnvironmentKey, comparing keys case-insensitively,
        /// so "Test" matches "test". If nothing matches, or htConfig is null, it writes the
        /// currently selected item's key back as CurEnvironmentKey and reinitializes myPlugin when
        /// one is set. The combo box must hold a selected item for that fallback; an empty list
        /// makes SelectedItem null.
        /// </summary>
        private void BindEnvironment()
        {
            bool exist = false;
            string configFileName = String.Empty;
            if (htConfig != null)
            {
                // A missing CurEnvironmentKey entry makes ToString throw a NullReferenceException,
                // because this method has no try block.
                string curEnvironmentKey = htConfig["CurEnvironmentKey"].ToString();
                for (int index = 0; index < cbEnvrionment.Items.Count; index++)
                {
                    EnvCBListItem eCBListItem = (EnvCBListItem)cbEnvrionment.Items[index];
                    // Stops at the first match, so with duplicate keys the earlier item wins.
                    if (eCBListItem.Key.ToLower().CompareTo(curEnvironmentKey.ToLower()) == 0)
                    {
                        cbEnvrionment.SelectedIndex = index;
                        configFileName = eCBListItem.Value;
                        exist = true;
                        break;
                    }
                }
            }
            // Persists the fallback choice, so the configuration and the combo box agree
            // afterward.
            if (!exist)
            {
                string curEnvirString = ((EnvCBListItem)cbEnvrionment.SelectedItem).Key;
                Global.Plugins.ConfigurationInfo.updateValue("Systems", "CurEnvironmentKey", curEnvirString);
                if (myPlugin != null)
                {
                    myPlugin.Initialize();
                }
            }
        }

        /// <summary>
        /// Parses the "Envrionment" entry, written as pairs of key and display name such as
        /// "dev:Development|prd:Production". Pairs are split on '|', dropping empty pieces, and
        /// each pair is split on ':'. Each becomes an EnvCBListItem built from the name and the
        /// key. Errors are logged and the items added so far are kept.
        /// </summary>
        private void InitEnvironment()
        {
            try
            {
                this.cbEnvrionment.Items.Clear();
                Hashtable htConfig = Global.Plugins.ConfigurationInfo.getSection("Systems");
                // The local htConfig hides the field of the same name but reads the same "Systems"
                // section fresh; a missing entry throws and is logged.
                string envrionmentInfo = htConfig["Envrionment"].ToString();
                // RemoveEmptyEntries means a trailing or doubled '|' adds no blank item.
                string[] array = envrionmentInfo.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string env in array)
                {
                    // A pair without ':' makes index 1 throw IndexOutOfRangeException, which stops
                    // parsing at that pair.
                    string key = env.Split(':')[0];
                    string name = env.Split(':')[1];
                    EnvCBListItem li = new EnvCBListItem(name, key);
                    this.cbEnvrionment.Items.Add(li);
                }
                // Throws when no item was added; the catch logs it and leaves nothing selected.
                this.cbEnvrionment.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Logger.wirte(ex);
            }
        }

        #endregion

        private void CalculationLocation()
        {
        }
        #region 登陆，退出窗口

        /// <summary>
        ///  登陆按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonLogin_Click(object sender, System.EventArgs e)
        {
            // Validates on the UI thread in this order: account, password, code present, code
            // matching. Each failure shows a message and returns, and the finally block re-enables
            // the buttons. Once validation passes, the logon itself runs on a thread-pool thread;
            // agency mode uses AgencyConnect, otherwise a duplicate-session check comes first and
            // then Connect.
            try
            {
                try
                {
                    // The buttons are disabled for the duration of the handler so a second click
                    // cannot start another validation while this one runs.
                    this.buttonExit.Enabled = false;
                    this.btSetNetWork.Enabled = false;
                    buttonLogin.Enabled = false;
                    // Trim makes input of only spaces count as empty.
                    if (username.Text.Trim().Equals(""))
                    {
                        MessageBox.Show("请输入用户名！", "错误提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        username.Focus();
                        return;
                    }
                    if (password.Text.Trim().Equals(""))
                    {
                        MessageBox.Show("请输入密码！", "错误提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        password.Focus();
                        return;
                    }
                    // Agency mode has no visible code box, so both code checks are skipped there.
                    if (tbVerifyCode.Text.Trim().Equals("") && !this._IsAgency)
                    {
                        MessageBox.Show("请输入验证码！", "错误提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        tbVerifyCode.Focus();
                        return;
                    }
                    // The comparison is exact, after trimming. If the picture shows "0472", then "
                    // 0472 " passes and "472" fails, and a failure draws a new code.
                    if (!randomCode.Equals(tbVerifyCode.Text.Trim()) && !this._IsAgency)
                    {
                        MessageBox.Show("验证码错误,请重新输入.", "错误提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        //重新生成验证码
                        updatePic();
                        tbVerifyCode.Text = "";
                        tbVerifyCode.Focus();
                        return;
                    }
                    // Agency logon skips the duplicate-session check, the message-file cleanup and
                    // the server selection.
                    if (this._IsAgency)
                    {
                        Logger.wirte(MsgType.Normal, "启动登录线程");

                        // The string "null" matches neither failure text in EnableControls, so
                        // only the controls' enabled state changes.
                        EnableControls(false, "null");
                        WaitCallback callBack = new WaitCallback(AgencyConnect);

                        ThreadPool.QueueUserWorkItem(callBack);
                    }
                    else
                    {
                        // The same duplicate-session check as the auto-login, but here it only
                        // warns and leaves the process running.
                        bool loggedOnElsewhere = WinSendMessage.SendMessageByProcessName("NewSysFrame", username.Text.Trim(), this.Handle);
                        if (loggedOnElsewhere)
                        {
                            MessageBox.Show("您已登录" + username.Text.Trim() + ";不能重复登录.", "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            // Saves the memory file before logon, so the typed account is
                            // remembered even if the logon fails.
                            recordUsername(username.Text.Trim());
                            // For account "A123" the path is the application base directory plus
                            // "yjmessageA123.xml"; any existing file is removed before logging on.
                            string messageXmlfileName = AppDomain.CurrentDomain.BaseDirectory + "yjmessage" + username.Text.Trim() + ".xml";
                            if (File.Exists(messageXmlfileName))
                                File.Delete(messageXmlfileName);
                            Logger.wirte(MsgType.Normal, "启动登录线程");

                            // firstSelectIndex is the row that matched the plugin's current
                            // server. If the user picked another row, setServerInfo saves it and
                            // reinitializes the plugin before the logon starts.
                            if (firstSelectIndex != this.listBoxServerSpeed.SelectedIndex && this.listBoxServerSpeed.SelectedIndex != -1)
                            {
                                setServerInfo();
                                firstSelectIndex = this.listBoxServerSpeed.SelectedIndex;
                            }

                            // Sets loadingCircle1.Active, which keeps buttonLogin disabled in the
                            // finally block until the worker re-enables it.
                            EnableControls(false, "null");

                            // Connect runs on a pool thread and reports back only through Invoke,
                            // so this handler returns at once.
                            WaitCallback callBack = new WaitCallback(Connect);
                            ThreadPool.QueueUserWorkItem(callBack);
                            Logger.wirte(MsgType.Debug, "登录成功");
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Logger.wirte(MsgType.Error, ex.Message);
                }
            }
            finally
            {
                this.buttonExit.Enabled = true;
                this.btSetNetWork.Enabled = true;
                //登录线程运行时登录按钮保持禁用，由登录线程恢复
                buttonLogin.Enabled = !loadingCircle1.Active;
            }
        }

        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void LoginForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private delegate void AddListBoxCallBack();

        //关闭连接,退出程序
        private void CloseForm()
        {
            this.Close();
            this.Dispose();
        }

        #endregion


        #endregion
        #region 其他函数

        /// <summary>
        ///  设置控件文字和位置
        /// </summary>
        private void SetControlText(bool b)
        {
            // Applies the skin and texts, then switches the layout for agency mode. The
            // mode-specific background image becomes the window shape through
            // BitmapRegion.CreateControlRegion. Button images, the icon and the account length
            // limit come from resources and config, and the remembered account is restored. In
            // agency mode, every control tied to the code, environment or server list is hidden,
            // and the rest move to fixed pixel positions.
            try
            {
                new BitmapRegion();
                // Agency and normal login use different background images, so the window outline
                // differs between the modes.
                string bgStyle = _IsAgency ? "TradeImg_AgencyTradeLoginBG" : "TradeImg_TradeLoginBG";

                Image bgImg = Global.Plugins.SysResourceManager.GetObject(bgStyle) as Image;
                if (bgImg != null)
                {
                    // The region is built from a copy of the resource image, so the copy, not the
                    // shared resource object, is passed to CreateControlRegion.
                    Bitmap bitmap = new Bitmap(bgImg);
                    BitmapRegion.CreateControlRegion(this, bitmap);
                }

                this.Text = "登录";


                labUsername.Text = "交易账号";
                if (bpasswordflag)
                {
                    labPassword.Text = Global.Plugins.PMESResourceManager.GetString("PMESStr_LF_LABPASSWORD");
                }
                else
                {
                    labPassword.Text = Global.Plugins.SysResourceManager.GetString("TradeStr_LAB_PASSWORD");
                }
                labPassword.Text = "密码";
                buttonLogin.Text = Global.Plugins.SysResourceManager.GetString("TradeStr_BUTTON_LOGIN");
                buttonExit.Text = Global.Plugins.SysResourceManager.GetString("TradeStr_BUTTON_EXIT");


                // readUsername sets userProtect.Checked. When the stored flag differs,
                // CheckedChanged fires and calls userMemory_Click, which rewrites the memory file
                // with the name just read.
                readUsername();


                buttonLogin.BackgroundImage = Global.Plugins.SysResourceManager.GetObject("TradeImg_dl_btn") as Image;
                buttonExit.BackgroundImage = Global.Plugins.SysResourceManager.GetObject("TradeImg_tc_btn") as Image;
                btSetNetWork.BackgroundImage = Global.Plugins.SysResourceManager.GetObject("TradeImg_setBt") as Image;
                btTestSpeed.BackgroundImage = Global.Plugins.SysResourceManager.GetObject("TradeImg_setBt") as Image;

                this.Icon = Global.Plugins.SystemIcon;


                // Tools.ObjToInt converts the config value; the resulting number becomes the
                // TextBox's character limit.
                username.MaxLength = Tools.ObjToInt(htConfig["UsernameMaxLength"]);
                loadingCircle1.Visible = false;
                // Keeps the typed code no longer than the generated one.
                tbVerifyCode.MaxLength = CODELENGTH;
                if (_IsAgency)
                {
                    labUsername.Text = "客户账号";
                    labPassword.Text = "电话密码";
                    lbVerifyCode.Visible = false;
                    tbVerifyCode.Visible = false;
                    pbVerifyCode.Visible = false;
                    btSetNetWork.Visible = false;
                    labEnvrionment.Visible = false;
                    cbEnvrionment.Visible = false;
                    btTestSpeed.Visible = false;
                    listBoxServerSpeed.Visible = false;
                    labelTitle.Visible = false;
                    labelTitleSpeed.Visible = false;
                    // Fixed agency positions in pixels: labels at x 21, text boxes at x 95, and
                    // the checkboxes to their right at x 216.
                    labUsername.Location = new Point(21, 60);
                    labPassword.Location = new Point(21, 110);

                    username.Location = new Point(95, 56);
                    password.Location = new Point(95, 106);
                    userMemory.Location = new Point(216, 56);
                    userProtect.Location = new Point(216, 77);
                    buttonLogin.Location = new Point(75, 155);
                    buttonExit.Location = new Point(175, 155);
                }

                if (!labEnvrionment.Visible && !_IsAgency)
                {
                    int environmentFakeLabelHeight = 0;
                    userMemory.Top -= environmentFakeLabelHeight;
                    userProtect.Top -= environmentFakeLabelHeight;
                    labUsername.Top -= environmentFakeLabelHeight;
                    username.Top -= environmentFakeLabelHeight;
                    labPassword.Top -= environmentFakeLabelHeight;
                    password.Top -= environmentFakeLabelHeight;
                    lbVerifyCode.Top -= environmentFakeLabelHeight;
                    tbVerifyCode.Top -= environmentFakeLabelHeight;
                    pbVerifyCode.Top -= environmentFakeLabelHeight;

                    buttonLogin.Top -= environmentFakeLabelHeight / 2;
                    buttonExit.Top -= environmentFakeLabelHeight / 2;
                    btSetNetWork.Top -= environmentFakeLabelHeight / 2;
                }

                username.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Matches EnableControls so that worker threads can pass it to Invoke with an enabled flag
        /// and a message.
        /// </summary>
        private delegate void BooleanCallback(bool enable, string info);

        /// <summary>
        /// Assigned in LoginForm_Load; a worker invoking it before then would pass a null delegate.
        /// </summary>
        private BooleanCallback enableControls;

        /// <summary>
        /// Polls every 100 ms and returns only once the window handle exists, because Invoke on a
        /// form without a handle throws.
        /// </summary>
        private void WaitForHandle()
        {
            while (!this.IsHandleCreated)
            {
                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// Switches between the busy and idle states; it must run on the UI thread. With false, the
        /// inputs and the login button are disabled, the spinner is shown and started, and the
        /// close picture is hidden; true reverses all of that. info is compared with two exact
        /// logon failure texts. Wrong password clears the password and code and focuses the
        /// password box. Unknown account clears the account and code and focuses the account box.
        /// Any other text changes only the enabled state.
        /// </summary>
        private void EnableControls(bool enable, string info)
        {
            try
            {
                username.Enabled = enable;
                password.Enabled = enable;
                tbVerifyCode.Enabled = enable;
                userMemory.Enabled = enable;
                userProtect.Enabled = enable;
                pbVerifyCode.Enabled = enable;
                buttonLogin.Enabled = enable;
                // loadingCircle1.Active doubles as the busy flag that buttonLogin_Click's finally
                // block reads.
                loadingCircle1.Visible = !enable;
                loadingCircle1.Active = !enable;
                pictureBoxClose.Visible = enable;
                if (info.Equals("登录失败！交易密码输入有误！"))
                {
                    password.Text = "";
                    tbVerifyCode.Text = "";
                    password.Focus();
                }
                else if (info.Equals("登录失败！交易代码不存在！"))
                {
                    username.Text = "";
                    tbVerifyCode.Text = "";
                    username.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }


        /// <summary>
        /// 自动登录
        /// </summary>
        /// <param name="obj"></param>
        public void Connect(object obj)
        {
            //登录线程中，在窗口线程上读取用户名、密码和窗口句柄
            string name = string.Empty, pass = string.Empty;
            // Connect runs on a pool thread and decides the whole logon outcome. Every failure or
            // cancellation path ends in one of two ways. One sets DialogResult to No and exits the
            // application when a SysFrame process accepts a "false" message. The other resets the
            // form for another attempt, with DialogResult None. Success passes the agreement
            // dialogs and the password checks and ends with DialogResult OK.
            IntPtr handle = IntPtr.Zero;
            // A single Invoke reads the text boxes and the window handle together on the UI
            // thread. The handle is reused later for the cross-process messages.
            Invoke(new MethodInvoker(() => { name = username.Text; pass = password.Text; handle = Handle; }));
            // Credentials come from the text boxes when both are filled, otherwise from the
            // command-line properties when both of those are set. Failing both, the possibly empty
            // box values are passed on to the plugin.
            if (name != "" && pass != "")
            {
                Global.Plugins.SysLogonInfo.TraderID = name;
                Global.Plugins.SysLogonInfo.Password = pass;
            }
            else if (this.UserName != "" && this.PassWord != "")
            {
                Global.Plugins.SysLogonInfo.TraderID = this.UserName;
                Global.Plugins.SysLogonInfo.Password = this.PassWord;
            }
            else
            {
                Global.Plugins.SysLogonInfo.TraderID = name;
                Global.Plugins.SysLogonInfo.Password = pass;
            }
            // The "Version" value is cast directly to string and handed to the plugin with the
            // credentials.
            Global.Plugins.SysLogonInfo.VersionInfo = (string)this.htConfig["Version"];

            string message = String.Empty;
            bool result = false;

            try
            {
                // On success, the plugin fills message with text that is later logged; on failure,
                // it explains the reason.
                result = myPlugin.Logon(ref message);
            }
            catch (Exception)
            {
                // Setting a non-None DialogResult on a modal form closes it. No exit or return
                // happens unless the message below succeeds, so after an exception execution falls
                // through to the failure path with result still false.
                Invoke(new MethodInvoker(() => DialogResult = DialogResult.No));
                // Sends "false" to processes named "SysFrame" using this window's handle. When
                // that reports success, both the thread's message loop and the application are
                // shut down.
                if (WinSendMessage.isSuccessSendMsgByProcessName("SysFrame", "false", handle))
                {
                    Application.ExitThread();
                    Application.Exit();
                }
            }

            Logger.wirte(MsgType.Normal, "登录返回信息：" + result + "  " + message);
            // An empty failure message is replaced by a generic network or service text before it
            // is shown.
            if (!result)//登录失败
            {
                if (message == "")
                {
                    message = "登录失败，可能网络配置有误或者服务已停止！";
                }
                Invoke(new MethodInvoker(() => MessageBox.Show(message, "无法连接", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                Process[] processes = Process.GetProcessesByName("SysFrame");
                if (processes.Length != 0)
                {
                    if (WinSendMessage.isSuccessSendMsgByProcessName("SysFrame", "false", handle))
                    {
                        Application.ExitThread();
                        Application.Exit();
                    }
                }
                // The reset order matters. A new code is drawn first. The thread then waits for
                // the handle so Invoke cannot throw. The controls are re-enabled with the message,
                // so a wrong password or unknown account clears the right fields. Last,
                // DialogResult None keeps the dialog open for another try.
                updatePic();
                WaitForHandle();
                BooleanCallback cb = enableControls;
                Invoke(cb, new object[] { true, message });
                // None leaves a modal form open, whereas No or OK would close it.
                Invoke(new MethodInvoker(() => DialogResult = DialogResult.None));
                return;
            }

            // The trimmed account read at the start is saved after a successful logon.
            recordUsername(name.Trim());

            try
            {
                // displayCommit shows its dialog on the UI thread and records the answer in
                // commitAgree, which this thread reads once Invoke returns.
                DisPlayCommitCallBack cb2 = new DisPlayCommitCallBack(displayCommit);
                this.Invoke(cb2);
                // A declined agreement has already disposed the plugin inside displayCommit; here
                // the form is reset and DialogResult is set to No.
                if (!commitAgree)
                {
                    updatePic();
                    Invoke(enableControls, true, "");
                    Invoke(new MethodInvoker(() => DialogResult = DialogResult.No));

                    Process[] processes = Process.GetProcessesByName("SysFrame");
                    if (processes.Length != 0)
                    {
                        if (WinSendMessage.isSuccessSendMsgByProcessName("SysFrame", "false", handle))
                        {
                            Application.ExitThread();
                            Application.Exit();
                        }
                    }
                    return;
                }

                // The balance report is shown only for the plugin named "Trade".
                if (myPlugin.Name == "Trade")
                {
                    DisPlayBalanceCallBack cb3 = new DisPlayBalanceCallBack(displayBalance);
                    this.Invoke(cb3);
                    if (!balanceAgree)
                    {
                        updatePic();
                        Invoke(enableControls, true, "");
                        Invoke(new MethodInvoker(() => DialogResult = DialogResult.No));

                        Process[] processes = Process.GetProcessesByName("SysFrame");
                        if (processes.Length != 0)
                        {
                            if (WinSendMessage.isSuccessSendMsgByProcessName("SysFrame", "false", handle))
                            {
                                Application.ExitThread();
                                Application.Exit();
                            }
                        }
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // An exception from either agreement step sets DialogResult to No and may exit the
                // application. Otherwise execution continues to the password checks below.
                Invoke(new MethodInvoker(() => DialogResult = DialogResult.No));

                Process[] processes = Process.GetProcessesByName("SysFrame");
                if (processes.Length != 0)
                {
                    if (WinSendMessage.isSuccessSendMsgByProcessName("SysFrame", "false", handle))
                    {
                        Application.ExitThread();
                        Application.Exit();
                    }
                }
            }

            #region 检测是否修改了原始密码
            // ChgPWD "1" means the account still uses its initial password. The user is warned,
            // and then a ChangePW dialog is created and shown on the UI thread, its forcing flag
            // taken from "ForceChangePassword". Cancelling it disposes the plugin and resets the
            // form.
            if (Global.Plugins.SysLogonInfo.ChgPWD.Equals("1"))
            {
                Invoke(new MethodInvoker(() => MessageBox.Show("您还未修改原始密码，为了您的交易安全，请及时修改！", "温馨提示", MessageBoxButtons.OK, MessageBoxIcon.Warning)));

                // The dialog is constructed through Invoke so that its window belongs to the UI
                // thread. Its DialogResult is read from this thread after ShowDialog returns.
                ChangePW cpw = (ChangePW)Invoke(new Func<ChangePW>(() => new ChangePW(myPlugin, Tools.StrToBool((string)htConfig["ForceChangePassword"], false))));
                this.Invoke(new MethodInvoker(() => cpw.ShowDialog()));
                if (cpw.DialogResult == DialogResult.No)//取消登录
                {
                    Invoke(new MethodInvoker(() => MessageBox.Show("对不起您没有修改密码，系统注销", "无法连接", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                    myPlugin.Dispose();
                    updatePic();
                    Invoke(enableControls, true, "");
                    Invoke(new MethodInvoker(() => DialogResult = DialogResult.No));

                    Process[] processes = Process.GetProcessesByName("SysFrame");
                    if (processes.Length != 0)
                    {
                        if (WinSendMessage.isSuccessSendMsgByProcessName("SysFrame", "false", handle))
                        {
                            Application.ExitThread();
                            Application.Exit();
                        }
                    }
                    return;
                }
            }
            #endregion

            #region 在登录的时候 修改密码
            // When "IsModifyPassword" is true, a weak password forces a change. The password is
            // weak if its trimmed length is under 8, or it is all ASCII digits, or all ASCII
            // letters. For example, "a1b2" is too short, "12345678" is all digits, "abcdefgh" is
            // all letters, and "abc12345" passes.
            bool IsModify = Tools.StrToBool((string)htConfig["IsModifyPassword"], false);

            if (IsModify)
            {
                // The length test uses the trimmed password; IsNumeric and IsAlphabet examine the
                // untrimmed one.
                if (Global.Plugins.SysLogonInfo.Password.Trim().Length < 8 || IsNumeric(Global.Plugins.SysLogonInfo.Password) || IsAlphabet(Global.Plugins.SysLogonInfo.Password))
                {
                    if (Global.Plugins.SysLogonInfo.Password.Trim().Length < 8)
                    {
                        Invoke(new MethodInvoker(() => MessageBox.Show("您的密码长度不够，为了您的交易安全，请修改密码为8位以上，以数字和字母组合的密码！", "温馨提示", MessageBoxButtons.OK, MessageBoxIcon.Warning)));
                    }
                    else
                    {
                        Invoke(new MethodInvoker(() => MessageBox.Show("您的密码过于简单，为了您的交易安全，请修改密码为8位以上，以数字和字母组合的密码！", "温馨提示", MessageBoxButtons.OK, MessageBoxIcon.Warning)));
                    }
                    ChangePW cpw = (ChangePW)Invoke(new Func<ChangePW>(() => new ChangePW(myPlugin, IsModify)));
                    this.Invoke(new MethodInvoker(() => cpw.ShowDialog()));
                    if (cpw.DialogResult == DialogResult.No)//取消登录
                    {
                        Invoke(new MethodInvoker(() => MessageBox.Show("对不起您没有修改密码，系统注销", "无法连接", MessageBoxButtons.OK, MessageBoxIcon.Error)));

                        myPlugin.Dispose();
                        updatePic();
                        Invoke(enableControls, true, "");
                        Invoke(new MethodInvoker(() => DialogResult = DialogResult.No));

                        Process[] processes = Process.GetProcessesByName("SysFrame");
                        if (processes.Length != 0)
                        {
                            if (WinSendMessage.isSuccessSendMsgByProcessName("SysFrame", "false", handle))
                            {
                                Application.ExitThread();
                                Application.Exit();
                            }
                        }
                        return;
                    }
                }

            }
            #endregion

            // Closes the modal dialog with OK; callers that show this form as a dialog take OK as
            // a successful logon.
            Invoke(new MethodInvoker(() => DialogResult = DialogResult.OK));


            // Only the command-line constructor sets firstRun. On that path this method opens the
            // main window itself.
            if (firstRun && this.Args != null)
            {
                DisPlayFrameCallBack cb2 = new DisPlayFrameCallBack(ShowFrame);
                this.Invoke(cb2);
            }
        }

        private delegate void DisPlayFrameCallBack();

        /// <summary>
        /// Opens the main Frame with the original arguments and the logged-on plugin. It then sends
        /// "true" to processes named "SysFrame" and hides this form instead of closing it.
        /// </summary>
        public void ShowFrame()
        {
            Frame frm = new Frame(Args, myPlugin);
            frm.isLogin = true;
            frm.Show();
            WinSendMessage.isSuccessSendMsgByProcessName("SysFrame", "true", this.Handle);
            this.Hide();
        }
        /// <summary>
        /// The agency version of Connect: it stores the trimmed agency number and phone password,
        /// then calls AgencyLogon. Failure handling matches Connect's reset path without the
        /// application-exit step. Success skips the agreement dialogs and password checks.
        /// </summary>
        public void AgencyConnect(object obj)
        {
            string name = string.Empty, pass = string.Empty;
            Invoke(new MethodInvoker(() => { name = username.Text.Trim(); pass = password.Text.Trim(); }));
            Global.Plugins.SysLogonInfo.AgencyNo = name;
            Global.Plugins.SysLogonInfo.AgencyPhonePassword = pass;
            string message = string.Empty;
            // Called without a try block.
            bool result = myPlugin.AgencyLogon(ref message);
            Logger.wirte(MsgType.Normal, "登录返回信息：" + result + "  " + message);
            if (!result)//登录失败
            {
                if (message == "")
                {
                    message = "登录失败，可能网络配置有误或者服务已停止！";
                }
                Invoke(new MethodInvoker(() => MessageBox.Show(message, "无法连接", MessageBoxButtons.OK, MessageBoxIcon.Error)));
                updatePic();
                WaitForHandle();
                BooleanCallback cb = enableControls;
                Invoke(cb, new object[] { true, message });
                Invoke(new MethodInvoker(() => DialogResult = DialogResult.None));
                return;
            }

            // Agency mode writes the name to agencyUserNameFile, because recordUsername checks
            // _IsAgency.
            recordUsername(name);


            Invoke(new MethodInvoker(() => DialogResult = DialogResult.OK));
        }

        #region 检测密码和用户名的正确性

        //判断密码是否全部为数字
        internal static bool IsNumeric(string str)
        {
            // Returns true only when every byte of the ASCII encoding lies between 48 and 57, the
            // digits '0' to '9'. Null or empty input returns false.
            try
            {
                if (str == null || str.Length == 0)
                    return false;

                ASCIIEncoding ascii = new ASCIIEncoding();

                // ASCIIEncoding turns characters outside ASCII into '?', so full-width digits such
                // as "１２" become "??" and fail the test.
                byte[] bytestr = ascii.GetBytes(str);

                foreach (byte c in bytestr)
                {
                    // For example, "2024" passes and "20 24" fails on the space, which is byte 32.
                    if (c < 48 || c > 57)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
                return false;
            }
            return true;
        }

        //判断密码是否全部为字母
        internal static bool IsAlphabet(string str)
        {
            // Returns true only when every byte is an ASCII letter, 65 to 90 or 97 to 122; null or
            // empty input returns false.
            try
            {
                if (str == null || str.Length == 0)
                    return false;

                ASCIIEncoding ascii = new ASCIIEncoding();

                byte[] bytestr = ascii.GetBytes(str);

                foreach (byte c in bytestr)
                {
                    // "Password" passes; "Pass_word" fails because '_' is 95, inside the 91 to 96
                    // gap between 'Z' and 'a'.
                    if (c < 65 || c > 122)
                    {
                        return false;
                    }
                    else if (c > 90 && c < 97) //A(65)-Z(90),a(97)-z(122)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
                return false;
            }
            return true;
        }
        #endregion

        #region 外挂

        /// <summary>
        /// Lets Connect run displayCommit on the UI thread through Invoke.
        /// </summary>
        private delegate void DisPlayCommitCallBack();
        /// <summary>
        /// Resets commitAgree to true, then shows CommitForm only when three things hold.
        /// IsDisplayCommit must be true, FirstLogon must be true (its default), and
        /// "IsDisplayCommitday" must differ from today's short date string. Declining disposes the
        /// plugin and sets commitAgree to false.
        /// </summary>
        private void displayCommit()
        {
            try
            {
                commitAgree = true;
                bool IsDisplayCommit = Tools.StrToBool((string)htConfig["IsDisplayCommit"], false);
                bool FirstLogon = Tools.StrToBool((string)htConfig["FirstLogon"], true);
                string Time = (string)htConfig["IsDisplayCommitday"];
                if (IsDisplayCommit)
                {
                    if (FirstLogon)
                    {
                        // A missing "IsDisplayCommitday" leaves Time null, so Equals throws. The
                        // catch reports it, and commitAgree stays true.
                        if (!(Time.Equals(DateTime.Now.Date.ToShortDateString())))
                        {
                            CommitForm release = new CommitForm();
                            release.ShowDialog();
                            // Only No counts as declining; any other result lets the logon
                            // continue.
                            if (release.DialogResult == DialogResult.No)
                            {
                                myPlugin.Dispose();
                                commitAgree = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Written on the UI thread inside displayCommit and read on the logon thread after Invoke
        /// returns.
        /// </summary>
        bool commitAgree = true;

        private delegate void DisPlayBalanceCallBack();
        private void displayBalance()
        {
            try
            {
                balanceAgree = true;
                bool IsDisplayBalance = Tools.StrToBool((string)htConfig["IsDisplayBalance"], false);
                if (IsDisplayBalance)
                {
                    // ReportUrl is appended directly, so it must begin with the path separator for
                    // the Uri to be valid. A Uri parse error is caught below, and balanceAgree
                    // stays true.
                    string Url = "http://" + myPlugin.IpAddress + ":" + myPlugin.Port;
                    string ReportUrl = (string)htConfig["ReportUrl"];
                    Url = Url + ReportUrl;
                    BalanceForm form = new BalanceForm();
                    form.Url = new Uri(Url);
                    form.ShowDialog();
                    if (form.DialogResult == DialogResult.No)
                    {
                        balanceAgree = false;
                        myPlugin.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Reset to true on each call to displayBalance; Connect reads it only for the "Trade"
        /// plugin.
        /// </summary>
        bool balanceAgree = true;

        #endregion

        #endregion
        #region 记忆窗口属性 密码输入框属性
        /// <summary>
        /// Relative file names, resolved against the process's current directory.
        /// </summary>
        private string userNameFile = "user.memory";
        private string agencyUserNameFile = "agencyUser.memory";
        /// <summary>
        /// The account restored from the memory file, trimmed. userMemory_Click writes it back when
        /// the account box is empty.
        /// </summary>
        private string rememberedName = String.Empty;
        /// <summary>
        /// Toggling userProtect masks the account box with '#' or shows plain text again, then
        /// saves both checkbox states to the memory file.
        /// </summary>
        private void userProtect_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (userProtect.Checked)
                {
                    username.PasswordChar = '#';
                }
                else
                {
                    // '\0' as PasswordChar turns masking off.
                    username.PasswordChar = '\0';
                }
                userMemory_Click(sender, e);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Saves the trimmed account from the box, or rememberedName if the box is blank, so
        /// toggling a checkbox with an empty box keeps the stored name.
        /// </summary>
        private void userMemory_Click(object sender, System.EventArgs e)
        {
            try
            {
                if (username.Text.Trim() != "")
                {
                    recordUsername(username.Text.Trim());
                }
                else
                {
                    recordUsername(rememberedName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        /// <summary>
        /// The file layout is userMemory as one byte, userProtect as one byte, then the encoded
        /// account only when remembering. The account is stored as a length-prefixed BinaryWriter
        /// string in big-endian UTF-16. FileMode.Create truncates the file, so saving with
        /// userMemory unchecked drops any stored name. Errors are logged, and whichever streams
        /// were opened are closed afterward.
        /// </summary>
        private void recordUsername(String username)
        {
            FileStream fs = null;
            BinaryWriter bw = null;

            try
            {
                // Agency and normal accounts are remembered in separate files.
                if (_IsAgency)
                {
                    fs = new FileStream(agencyUserNameFile, FileMode.Create);
                }
                else
                {
                    fs = new FileStream(userNameFile, FileMode.Create);
                }
                // readUsername must use the same big-endian UTF-16 encoding, or the string length
                // and characters would not match.
                bw = new BinaryWriter(fs, System.Text.Encoding.BigEndianUnicode);

                bw.Write(userMemory.Checked);
                bw.Write(userProtect.Checked);
                // A missing name field is what makes readUsername's ReadString fail and clear the
                // account box.
                if (userMemory.Checked)
                {
                    bw.Write(encode(username));
                }
            }
            catch (Exception ex)
            {
                Logger.wirte(MsgType.Error, ex.Message);
            }

            if (bw != null)
            {
                bw.Close();
            }

            if (fs != null)
            {
                fs.Close();
            }
        }

        /// <summary>
        /// Reads the layout written by recordUsername from the file for the current mode. A missing
        /// file leaves every control as it is. A short or damaged file clears the account, while
        /// flags read before the failure are kept.
        /// </summary>
        private void readUsername()
        {
            try
            {
                if (_IsAgency)
                {
                    if (!File.Exists(agencyUserNameFile))
                    {
                        return;
                    }
                    // These streams are closed after the reads; an exception that escapes to the
                    // outer catch leaves them open.
                    FileStream fs = new FileStream(agencyUserNameFile, FileMode.Open);
                    BinaryReader br = new BinaryReader(fs, System.Text.Encoding.BigEndianUnicode);
                    // Defaults to the current checkbox state, so a failed first read leaves
                    // userProtect unchanged.
                    bool protect = userProtect.Checked;

                    try
                    {
                        // userMemory has a Click handler, not a CheckedChanged one, so setting
                        // Checked here does not write the file.
                        userMemory.Checked = br.ReadBoolean();
                        protect = br.ReadBoolean();
                        username.Text = decode(br.ReadString());
                    }
                    catch
                    {
                        username.Text = "";
                    }
                    // rememberedName is the fallback that userMemory_Click writes when the account
                    // box is empty.
                    rememberedName = username.Text.Trim();
                    br.Close();
                    fs.Close();
                    // Set last, so any CheckedChanged save sees the account just restored.
                    userProtect.Checked = protect;
                }
                else
                {
                    if (!File.Exists(userNameFile))
                    {
                        return;
                    }

                    FileStream fs = new FileStream(userNameFile, FileMode.Open);
                    BinaryReader br = new BinaryReader(fs, System.Text.Encoding.BigEndianUnicode);
                    bool protect = userProtect.Checked;
                    try
                    {
                        userMemory.Checked = br.ReadBoolean();
                        protect = br.ReadBoolean();
                        username.Text = decode(br.ReadString());
                    }
                    catch
                    {
                        username.Text = "";
                    }
                    rememberedName = username.Text.Trim();
                    br.Close();
                    fs.Close();
                    userProtect.Checked = protect;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        /// <summary>
        /// 将字符串中每个字符的编码加12,并按位置依次减2.
        /// </summary>
        /// <param name="str">要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public string encode(string str)
        {
            // Character i is shifted by 12 minus 2i. "abc" becomes 'a'+12='m', 'b'+10='l',
            // 'c'+8='k', giving "mlk". From position 7 on, the shift turns negative, for example
            // -8 at position 10.
            String coded = "";
            try
            {
                for (int i = 0; i < str.Length; i++)
                {
                    // In the default unchecked context, the char cast wraps modulo 65536, so
                    // decode's opposite shift restores every character exactly.
                    coded = coded + (char)(str[i] + 12 - i * 2);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
            return coded;
        }

        /// <summary>
        /// 解密函数
        /// </summary>
        /// <param name="str">待解密的字符串</param>
        /// <returns>解密的字符</returns>
        public string decode(string str)
        {
            // Reverses encode by shifting character i by 2i minus 12; "mlk" becomes "abc".
            String decoded = "";
            try
            {
                for (int i = 0; i < str.Length; i++)
                {
                    // The offset depends only on the position, so a decoded string always has the
                    // same length as its input.
                    decoded = decoded + (char)(str[i] - 12 + i * 2);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
            return decoded;
        }
        #endregion

        /// <summary>
        /// 窗体可移动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LoginForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                // Dragging starts only on a single click while the form is not maximized.
                if (this.WindowState != FormWindowState.Maximized && e.Clicks == 1)
                {

                    ReleaseCapture();

                    // Releases the mouse capture, then sends SC_MOVE plus HTCAPTION, which is
                    // 0xF012, as a system command. Windows then moves the borderless form as if
                    // its caption had been dragged.
                    SendMessage(this.Handle, WM_SYSCOMMAND, SC_MOVE + HTCAPTION, 0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }
        #region Move window
        //================================================================================
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        private static extern bool ReleaseCapture();
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern bool SendMessage(IntPtr hwnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// Window message and command values passed to SendMessage for dragging.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;
        #endregion

        #region 键盘事件

        /// <summary>
        /// Turns full-width forms of ASCII characters into plain ASCII while the user types the
        /// account.
        /// </summary>
        private void username_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                // U+FF01 to U+FF5D lie 65248 (0xFEE0) above their ASCII counterparts; full-width
                // '１' (65297) becomes '1' (49).
                if (e.KeyChar >= 65281 && e.KeyChar <= 65373)
                    e.KeyChar = (char)(e.KeyChar - 65248);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Applies the same conversion to the code box, so full-width digits can still match
        /// randomCode.
        /// </summary>
        private void tbVerifyCode_KeyPress(object sender, KeyPressEventArgs e)
        {
            try
            {
                if (e.KeyChar >= 65281 && e.KeyChar <= 65373)
                    e.KeyChar = (char)(e.KeyChar - 65248);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }


        #endregion

        /// <summary>
        /// Opens the proxy settings as a modal dialog; any exception is shown and logged.
        /// </summary>
        private void btSetNetWork_Click(object sender, EventArgs e)
        {
            try
            {
                SetProxyServer setProxyServer = new SetProxyServer();
                setProxyServer.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Takes effect only after Load: it saves the chosen key as CurEnvironmentKey and
        /// reinitializes myPlugin so the plugin picks up the new environment.
        /// </summary>
        private void cbEnvrionment_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_IsFirstLoad)
            {
                string curEnvirString = ((EnvCBListItem)cbEnvrionment.SelectedItem).Key;
                Global.Plugins.ConfigurationInfo.updateValue("Systems", "CurEnvironmentKey", curEnvirString);
                myPlugin.Initialize();
            }
        }


        private void LoginForm_Shown(object sender, EventArgs e)
        {
            // True when the command-line auto-login in Load already succeeded, so the form is
            // hidden as soon as it would appear.
            if (Args != null && Args.Length > 1 && DialogResult == DialogResult.OK)
            {
                this.Hide();
            }
        }


        /// <summary>
        /// WM_COPYDATA messages are handled here and not passed to the base procedure; all other
        /// messages go to default processing. Exceptions are shown and logged.
        /// </summary>
        protected override void DefWndProc(ref System.Windows.Forms.Message m)
        {
            try
            {
                switch (m.Msg)
                {
                    case WinSendMessage.WM_COPYDATA:
                        // Copies the unmanaged structure that lParam points to into a
                        // CopyDataStruct and then reads its str field.
                        CopyDataStruct cds = (CopyDataStruct)m.GetLParam(typeof(CopyDataStruct));
                        if (cds.str == "false")
                        {
                        }
                        break;
                    default:
                        base.DefWndProc(ref m);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "系统错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logger.wirte(MsgType.Error, ex.Message);
            }
        }


        /// <summary>
        /// Closing through the picture goes through the same Close path as the exit button.
        /// </summary>
        private void pictureBoxClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void pictureBoxClose_MouseEnter(object sender, EventArgs e)
        {
            // The hover and normal images come from the system resources on each mouse event.
            pictureBoxClose.Image = Global.Plugins.SysResourceManager.GetObject("TradeImg_dl_Close1") as Image;
        }

        private void pictureBoxClose_MouseLeave(object sender, EventArgs e)
        {
            pictureBoxClose.Image = Global.Plugins.SysResourceManager.GetObject("TradeImg_dl_Close") as Image;
        }

        #region 获取服务器1

        /// <summary>
        /// Guards serverLoad against queuing a probe pass while one is already running; ServerSpeed
        /// clears it on entry and sets it again after its loop.
        /// </summary>
        bool isRunServerLoad = true;

        /// <summary>
        /// The list row that matches the plugin's current address and port. buttonLogin_Click
        /// compares it with the selection to decide whether to save a new server.
        /// </summary>
        private int firstSelectIndex;

        /// <summary>
        /// A path into the plugin configuration document. getXmlDt appends "/Member" or "/Client"
        /// when that section exists, and setServerInfo and setServerInfoAfterIndex then use the
        /// longer path.
        /// </summary>
        private string xmlStrHead = "Root/SimulateEnviroment/ConfigInfo";

        /// <summary>
        /// Selects the list row for the server the plugin is using now. "CurServer" picks the
        /// group: 0 scans rows containing TelecomStr, 1 scans rows containing UnicomStr. The first
        /// row whose xmlDt address and port equal the plugin's is selected and remembered in
        /// firstSelectIndex.
        /// </summary>
        private void setServerInfoAfterIndex()
        {
            if (this.listBoxServerSpeed.IsDisposed)
            {
                return;
            }
            // Returns early if the list is disposed. Otherwise it reads the plugin's cached
            // configuration from its host by plugin name.
            PluginConfigInfo configInfo = (PluginConfigInfo)myPlugin.Host.HtConfigInfo[myPlugin.Name];
            XmlElement xmlEle = (XmlElement)configInfo.XmlDoc.SelectSingleNode(xmlStrHead);
            int index = 0;
            int count = this.listBoxServerSpeed.Items.Count;

            // A missing or non-numeric "CurServer" goes through Tools.StrToInt; any value other
            // than 0 or 1 selects nothing.
            index = Tools.StrToInt((string)htConfig["CurServer"]);

            if (index == 0)//telecom
            {
                int curTelecomIndex = Tools.StrToInt(xmlEle.SelectSingleNode("CurTelecomServer").InnerText.Trim());
                for (int i = 0; i < count; i++)
                {
                    string textLine = this.listBoxServerSpeed.Items[i].ToString();
                    if (textLine.IndexOf(TelecomStr) != -1)
                    {
                        // Row i of the list and row i of xmlDt describe the same server, because
                        // serverSpeedDefault builds the list straight from xmlDt.
                        String myIpAddress = this.xmlDt.Rows[i]["IPAddress"].ToString();
                        int myPort = Tools.StrToInt(this.xmlDt.Rows[i]["Port"].ToString());
                        if (myIpAddress == myPlugin.IpAddress && myPort == myPlugin.Port)
                        {
                            this.listBoxServerSpeed.SelectedIndex = i;
                            firstSelectIndex = i;
                            return;
                        }
                    }
                }
            }
            else if (index == 1)//netcom
            {
                int curNetcomIndex = Tools.StrToInt(xmlEle.SelectSingleNode("CurNetcomServer").InnerText.Trim());
                for (int i = 0; i < count; i++)
                {
                    string textLine = this.listBoxServerSpeed.Items[i].ToString();
                    if (textLine.IndexOf(UnicomStr) != -1)
                    {
                        String myIpAddress = this.xmlDt.Rows[i]["IPAddress"].ToString();
                        int myPort = Tools.StrToInt(this.xmlDt.Rows[i]["Port"].ToString());
                        if (myIpAddress == myPlugin.IpAddress && myPort == myPlugin.Port)
                        {
                            this.listBoxServerSpeed.SelectedIndex = i;
                            firstSelectIndex = i;
                            return;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// The server table shared by the list, the probe thread and setServerInfoAfterIndex.
        /// serverSpeedDefault replaces it with the ServerInfo table read from the plugin
        /// configuration.
        /// </summary>
        DataTable xmlDt = new DataTable();

        /// <summary>
        /// Rebuilds xmlDt from the plugin's cached configuration, with all telecom servers first
        /// and then all netcom servers. Each row carries ServerName, IPAddress and Port.
        /// </summary>
        private void getXmlDt()
        {

            PluginConfigInfo configInfo = (PluginConfigInfo)myPlugin.Host.HtConfigInfo[myPlugin.Name];
            XmlElement xmlEle = (XmlElement)configInfo.XmlDoc.SelectSingleNode(xmlStrHead);
            // When the section contains "Client", identity type "1" selects the Member subsection
            // and any other value selects Client.
            if (xmlEle.InnerXml.Contains("Client"))
            {
                string tempStr = "/";
                if (myPlugin.Host.IdentityType == "1")
                {
                    tempStr += "Member";
                }
                else
                {
                    tempStr += "Client";
                }
                xmlStrHead += tempStr;
                xmlEle = (XmlElement)xmlEle.SelectSingleNode(tempStr.Remove(0, 1));
            }
            // Clearing first keeps the rows in exactly the order of the two loops below.
            this.xmlDt.Rows.Clear();

            // Each ServerInfo node must have ServerName, IPAddress and Port children, or
            // SelectSingleNode returns null and InnerText throws.
            XmlElement curTelecomServerEle = (XmlElement)xmlEle.SelectSingleNode("AllTelecomServer");
            XmlNodeList telecomServerNodes = curTelecomServerEle.SelectNodes("ServerInfo");
            foreach (XmlNode server in telecomServerNodes)
            {
                DataRow row = this.xmlDt.NewRow();
                row["ServerName"] = server.SelectSingleNode("ServerName").InnerText;
                row["IPAddress"] = server.SelectSingleNode("IPAddress").InnerText;
                row["Port"] = server.SelectSingleNode("Port").InnerText;
                this.xmlDt.Rows.Add(row);
            }

            // Netcom rows follow the telecom rows, so the list groups servers by carrier in this
            // order.
            XmlElement curNetcomServerEle = (XmlElement)xmlEle.SelectSingleNode("AllNetcomServer");
            XmlNodeList netcomServerNodes = curNetcomServerEle.SelectNodes("ServerInfo");
            foreach (XmlNode server in netcomServerNodes)
            {
                DataRow row = this.xmlDt.NewRow();
                row["ServerName"] = server.SelectSingleNode("ServerName").InnerText;
                row["IPAddress"] = server.SelectSingleNode("IPAddress").InnerText;
                row["Port"] = server.SelectSingleNode("Port").InnerText;
                this.xmlDt.Rows.Add(row);
            }
        }

        /// <summary>
        /// Carrier markers searched for in server names; setServerInfo and setServerInfoAfterIndex
        /// tell the two groups apart by them.
        /// </summary>
        private string TelecomStr = "电信";
        private string UnicomStr = "联通";
        /// <summary>
        ///将电信和联通服务器加入到显示列表。
        /// </summary>
        private void serverSpeedDefault()
        {
            // Fills the list with one placeholder row per server, so the probe can later replace
            // rows by index. A configuration read error leaves a single error row and skips
            // everything else.
            this.listBoxServerSpeed.Items.Clear();
            DataSet dataSet = new DataSet();
            try
            {
                // Only the table named ServerInfo is used; it provides the column layout that
                // getXmlDt refills.
                dataSet.ReadXml(myPlugin.ConfigFileName);
            }
            catch (Exception ex)
            {
                string textStr = "获取服务器列表出错";
                this.listBoxServerSpeed.Items.Add(textStr);
                Logger.wirte(ex);
                return;
            }

            if (dataSet != null)
            {
                // A DataSet created with new is never null, so this always takes xmlDt from the
                // ServerInfo table.
                this.xmlDt = dataSet.Tables["ServerInfo"];
            }
            else
            {
                return;
            }
            getXmlDt();
            int count = xmlDt.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                string textStr = " ";
                string serverName = xmlDt.Rows[i]["ServerName"].ToString();
                int tempLen = serverName.Length;
                // Pads names shorter than 9 characters with two spaces per missing character; a
                // 4-character name gets 10 spaces.
                for (int j = tempLen; j < 9; j++)
                {
                    serverName = serverName + "  ";
                }
                textStr += serverName;
                string strSpeed = "---";
                int speedlen = strSpeed.Length;

                // "---" is padded with single spaces to 9 characters, giving "---" plus 6 spaces.
                for (int j = speedlen; j < 9; j++)
                {
                    strSpeed = strSpeed + " ";
                }
                textStr += strSpeed;
                textStr += "测速中";
                this.listBoxServerSpeed.Items.Add(textStr);
            }
            // Selection runs after the rows exist, since it indexes the list and xmlDt together.
            setServerInfoAfterIndex();
        }

        /// <summary>
        /// 获取服务器速度
        /// </summary>
        private void serverLoad()
        {
            // Probing runs on a pool thread because each server can take up to 2 seconds.
            if (isRunServerLoad)
            {
                WaitCallback callBack = new WaitCallback(ServerSpeed);
                ThreadPool.QueueUserWorkItem(callBack, null);
            }

        }

        /// <summary>
        /// Probes each server in turn and rewrites its row with the padded name, the latency and a
        /// rating. The bands are 0 to 50 ms "快", 51 to 200 "较快", 201 to 500 "较慢", 501 to 2000 "慢",
        /// over 2000 "非常慢", and -1 "N/A" with "无法连接". For example, 120 ms becomes "120ms" plus 4
        /// spaces, then "较快".
        /// </summary>
        private void ServerSpeed(object obj)
        {
            // Cleared here rather than in serverLoad, so the flag only flips once the thread
            // actually starts.
            isRunServerLoad = false;
            if (this.xmlDt == null)
            {
                return;
            }
            int count = xmlDt.Rows.Count;
            for (int i = 0; i < count; i++)
            {
                string textStr = " ";
                // The row count is checked again on every pass, because xmlDt can be refilled on
                // the UI thread while the probe runs.
                if (i >= xmlDt.Rows.Count)
                {
                    return;
                }
                string serverName = xmlDt.Rows[i]["ServerName"].ToString();
                int tempLen = serverName.Length;
                for (int j = tempLen; j < 9; j++)
                {
                    serverName = serverName + "  ";
                }
                textStr += serverName;
                String myIpAddress = xmlDt.Rows[i]["IPAddress"].ToString();
                int myPort = Tools.StrToInt(xmlDt.Rows[i]["Port"].ToString());
                // Blocks this thread for up to 2 seconds per unreachable server.
                int speed = TestConnServer(myIpAddress, myPort);
                if (speed == -1)
                {
                    textStr += "N/A     ";
                }
                else
                {
                    string strSpeed = speed.ToString() + "ms";
                    int speedlen = strSpeed.Length;

                    for (int j = speedlen; j < 9; j++)
                    {
                        strSpeed = strSpeed + " ";
                    }
                    textStr += strSpeed;
                }

                // Ratings are chosen by the measured milliseconds; -1 falls through to the final
                // else.
                if (speed >= 0 && speed <= 50)
                {
                    textStr += "快";
                }
                else if (speed > 50 && speed <= 200)
                {
                    textStr += "较快";
                }
                else if (speed > 200 && speed <= 500)
                {
                    textStr += "较慢";
                }
                else if (speed > 500 && speed <= 2000)
                {
                    textStr += "慢";
                }
                else if (speed > 2000)
                {
                    textStr += "非常慢";
                }
                else
                {
                    textStr += "无法连接";
                }

                //更新速度
                if (!IsDisposed)
                {
                    try
                    {

                        repaceListBoxLineCallBack cb = new repaceListBoxLineCallBack(UpdateListBoxLine);
                        // Invoke needs a window handle, so the thread waits here until one exists.
                        WaitForHandle();
                        // Marshals the row update to the UI thread; errors, for example from a
                        // form closed meanwhile, are logged.
                        Invoke(cb, new object[] { textStr, i });
                    }
                    catch (Exception ex)
                    {
                        Logger.wirte(ex);
                    }
                }

            }
            isRunServerLoad = true;
        }
        private delegate void repaceListBoxLineCallBack(string lineStr, int indexId);

        /// <summary>
        /// Replaces one list row by index on the UI thread. It checks for disposal and index range
        /// first, because the list may have been cleared or rebuilt since the probe started.
        /// </summary>
        private void UpdateListBoxLine(string lineStr, int indexId)
        {
            if (!this.listBoxServerSpeed.IsDisposed && indexId < this.listBoxServerSpeed.Items.Count)
            {
                this.listBoxServerSpeed.Items[indexId] = lineStr;
            }
        }


        /// <summary>
        /// Shared between TestConnServer and ConnectCallback. The callback compares its socket with
        /// the current one so that a late completion from an earlier probe does not signal the next
        /// probe.
        /// </summary>
        Socket socket;
        IPEndPoint hostEP;

        /// <summary>
        /// Measures TCP connect time in milliseconds to the first DNS address of the host. It
        /// returns -1 when the connection is not made within 2 seconds or any step throws.
        /// </summary>
        private int TestConnServer(string myIpAddress, int myPort)
        {
            try
            {
                // Only the first resolved address is tried; an empty result makes ips[0] throw,
                // which returns -1.
                IPAddress[] ips = Dns.GetHostAddresses(myIpAddress);
                IPAddress ip = ips[0];
                hostEP = new IPEndPoint(ip, myPort);
                //创建套接字
                socket = new Socket(hostEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // The clock starts before BeginConnect, so the time includes starting the
                // asynchronous connect.
                DateTime befDate = DateTime.Now;
                // Reset before starting, so a signal left over from an earlier probe cannot end
                // this wait early.
                connectDone.Reset();
                socket.BeginConnect(hostEP, ConnectCallback, socket);
                // Waits up to 2000 ms for ConnectCallback; a timeout just falls through to the
                // Connected test.
                connectDone.WaitOne(2000, false);
                if (socket.Connected)
                {
                    socket.Close();
                    DateTime aftDate = DateTime.Now;
                    TimeSpan ts = aftDate - befDate;
                    // Combines seconds and milliseconds, so an elapsed 1.25 seconds gives 1250.
                    return ts.Seconds * 1000 + ts.Milliseconds;
                }
                else
                {
                    socket.Close();
                    // A socket that is still connecting or has failed is closed and reported as
                    // -1.
                    return -1;
                }
            }
            catch
            {
                return -1;
            }

        }
        /// <summary>
        /// Signalled by ConnectCallback when the current probe's connect attempt finishes, whether
        /// it succeeded or not.
        /// </summary>
        private ManualResetEvent connectDone = new ManualResetEvent(false);
        //回调函数
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // AsyncState is the socket passed to BeginConnect, which may no longer be the
                // field's current socket.
                Socket socketr = (Socket)ar.AsyncState;
                // EndConnect throws when the connection failed or the socket was closed after a
                // timeout; the error is only logged.
                socketr.EndConnect(ar);
            }
            catch (Exception ex)
            {
                Logger.wirte(ex);
            }
            finally
            {
                //超时关闭的旧套接字不通知下一次测速
                if (ar.AsyncState == socket)
                    connectDone.Set();
            }
        }

        /// <summary>
        /// 将数据写回配置文件
        /// </summary>
        private void setServerInfo()
        {
            // Saves the selected list row as the current server. "CurServer" becomes 0 for telecom
            // or 1 for netcom. The row's position within its carrier group goes into
            // CurTelecomServer or CurNetcomServer, both in the plugin's file and in its cached
            // document. The plugin is then reinitialized, and the other plugins too when the
            // carrier changed.
            int index = 0;
            // Requires a selection; buttonLogin_Click calls this only when SelectedIndex is not
            // -1.
            string textLine = this.listBoxServerSpeed.Items[this.listBoxServerSpeed.SelectedIndex].ToString();

            // Any row without UnicomStr counts as telecom.
            if (textLine.IndexOf(this.UnicomStr) != -1)
            {
                index = 1;
            }


            // Writes through the plugin host's configuration, the same store that
            // setServerInfoAfterIndex reads "CurServer" from.
            myPlugin.Host.ConfigurationInfo.updateValue("Systems", "CurServer", index.ToString());

            int count = this.listBoxServerSpeed.Items.Count;
            int j = -1;
            int k = -1;

            // Counts each group's rows up to and including the selection, which gives a zero-based
            // index within the group. With rows telecom, telecom, netcom, netcom and the last one
            // selected, k ends at 1 and CurNetcomServer becomes 1.
            for (int i = 0; i < count; i++)
            {
                string textLines = this.listBoxServerSpeed.Items[i].ToString();
                if (textLines.IndexOf(this.UnicomStr) != -1)
                {
                    k++;
                }
                else if (textLines.IndexOf(this.TelecomStr) != -1)
                {
                    j++;
                }

                if (i == this.listBoxServerSpeed.SelectedIndex)
                {
                    break;
                }
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            // The file is reloaded and saved here, so the change persists beyond the in-memory
            // copy updated below.
            xmlDoc.Load(myPlugin.ConfigFileName);
            XmlNodeList nodes = xmlDoc.SelectSingleNode(xmlStrHead).ChildNodes;

            foreach (XmlNode node in nodes)
            {
                if (index == 0)
                {
                    if (node.Name == "CurTelecomServer")
                    {
                        node.InnerText = j.ToString();
                        break;
                    }
                }
                else
                {
                    if (node.Name == "CurNetcomServer")
                    {
                        node.InnerText = k.ToString();
                        break;
                    }
                }
            }
            // Saving rewrites the plugin's configuration file in place.
            xmlDoc.Save(myPlugin.ConfigFileName);

            // The cached document is updated too, so code reading HtConfigInfo sees the choice
            // without reloading the file.
            PluginConfigInfo configInfo = (PluginConfigInfo)myPlugin.Host.HtConfigInfo[myPlugin.Name];
            XmlElement xmlEle = (XmlElement)configInfo.XmlDoc.SelectSingleNode(xmlStrHead);

            if (index == 0)
            {
                xmlEle.SelectSingleNode("CurTelecomServer").InnerText = j.ToString();
            }
            else
            {
                xmlEle.SelectSingleNode("CurNetcomServer").InnerText = k.ToString();
            }
            // Compares the carrier of the new selection with the carrier of the original row. Only
            // a change of carrier reinitializes the other plugins, and that happens on a pool
            // thread.
            if (this.listBoxServerSpeed.Items[this.listBoxServerSpeed.SelectedIndex].ToString().IndexOf(UnicomStr) != this.listBoxServerSpeed.Items[firstSelectIndex].ToString().IndexOf(UnicomStr))
            {
                WaitCallback callBack = new WaitCallback(InitialPlugin);
                ThreadPool.QueueUserWorkItem(callBack, null);
            }
            // Reinitializes the login plugin synchronously, before Connect is queued.
            myPlugin.Initialize();

        }

        /// <summary>
        /// Calls Initialize on every available plugin except myPlugin, which setServerInfo
        /// reinitializes itself.
        /// </summary>
        private void InitialPlugin(object obj)
        {
            foreach (AvailablePlugin p in Global.Plugins.AvailablePlugins)
            {
                if (p.Instance != myPlugin)
                {
                    p.Instance.Initialize();
                }
            }
        }

        #endregion

        /// <summary>
        /// Owner-draws each server row: background, focus rectangle, then the text vertically
        /// centered in its bounds.
        /// </summary>
        private void listBoxServerSpeed_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                e.DrawBackground();
                e.DrawFocusRectangle();
                // The margin is half the leftover height. With the 20-pixel rows from MeasureItem
                // and a 13-pixel font, integer division gives 3.
                float upMargin = (e.Bounds.Height - e.Font.Height) / 2;

                // The text rectangle is one font-height tall and starts at that margin.
                RectangleF rect = new RectangleF(e.Bounds.X, e.Bounds.Y + upMargin, e.Bounds.Width, e.Font.Height);
                using (Brush brush = new SolidBrush(e.ForeColor))
                    e.Graphics.DrawString(listBoxServerSpeed.Items[e.Index].ToString(), e.Font, brush, rect);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Every row gets the same fixed height, which the vertical centering in DrawItem relies
        /// on.
        /// </summary>
        private void listBoxServerSpeed_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            e.ItemHeight = 20;
        }

        /// <summary>
        /// Starts another probe pass, unless isRunServerLoad shows one is still running.
        /// </summary>
        private void btTestSpeed_Click(object sender, EventArgs e)
        {
            serverLoad();
        }

    }
}
