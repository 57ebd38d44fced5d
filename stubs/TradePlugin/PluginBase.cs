// Stand-in plugins: the trading, quotes, message, bank and agency clients that the frame hosts are
// other products, clients of servers that are not rebuilt. This base holds what they share: the
// host, the config file beside the assembly (TradePlugin.xml) and the frame's callbacks.
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using PluginInterface;

namespace TradePlugin
{
    public abstract class PluginBase : IPlugin
    {
        protected Form form;
        protected EventProgress progress;
        protected EventHandler message;
        protected EventLogout logout;
        protected EventLockTree lockTree;
        protected EventAgencyLogout agencyLogout;
        protected EventReLoad reLoad;
        protected EventPlayMessage playMessage;

        public abstract string Name { get; }
        public abstract string Text { get; }
        public string Version { get { return GetType().Assembly.GetName().Version.ToString(); } }
        public bool IsEnable { get { return true; } }
        public virtual bool IsNeedLoad { get { return false; } }
        public virtual DisplayTypes DisplayType { get { return DisplayTypes.Model; } }
        public string IpAddress { get; protected set; }
        public int Port { get; protected set; }
        public string ConfigFileName { get { return Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "TradePlugin.xml"); } }
        public IPluginHost Host { get; set; }

        public virtual void Initialize() { }

        /// <summary>The plugin's form, made anew when the last one was closed.</summary>
        protected abstract Form CreateForm();

        public virtual Form GetForm(bool isLogin, ref string message)
        {
            if (form == null || form.IsDisposed)
                form = CreateForm();
            return form;
        }

        public virtual void CloseForm()
        {
            if (form != null && !form.IsDisposed)
                form.Close();
            form = null;
        }

        public virtual void Dispose()
        {
            CloseForm();
        }

        public virtual bool Logon(ref string message)
        {
            message = Text + "无需登录";
            return false;
        }

        public virtual bool AgencyLogon(ref string message)
        {
            message = Text + "无需登录";
            return false;
        }

        public virtual bool ChangePassword(string oldPassword, string newPassword, ref string message)
        {
            message = Text + "不能修改密码";
            return false;
        }

        public virtual void SetProgressEvent(EventProgress progress) { this.progress = progress; }
        public void SetMessageEvent(EventHandler message) { this.message = message; }
        public void SetLogoutEvent(EventLogout logout) { this.logout = logout; }
        public void SetLockTree(EventLockTree lockTree) { this.lockTree = lockTree; }
        public void SetAgencyLogoutEvent(EventAgencyLogout agencyLogout) { this.agencyLogout = agencyLogout; }
        public void SetReLoad(EventReLoad reLoad) { this.reLoad = reLoad; }
        public void SetPlayMessage(EventPlayMessage playMessage) { this.playMessage = playMessage; }

        /// <summary>The config file as it is on disk now.</summary>
        protected XmlDocument LoadConfig()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(ConfigFileName);
            return doc;
        }

        /// <summary>A form of the plugins' plain style: a title label and the given controls below it.</summary>
        protected static Form MakeForm(string name, string text, params Control[] controls)
        {
            Form f = new Form { Name = name, Text = text, Size = new System.Drawing.Size(600, 400) };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
            panel.Controls.Add(new Label { Text = text, AutoSize = true, Font = new System.Drawing.Font(f.Font.FontFamily, 14f) });
            panel.Controls.AddRange(controls);
            f.Controls.Add(panel);
            return f;
        }

        protected static Button MakeButton(string text, EventHandler click)
        {
            Button b = new Button { Text = text, AutoSize = true };
            b.Click += click;
            return b;
        }
    }
}
