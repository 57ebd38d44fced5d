// Stand-ins for the other plugins that the frame hosts (their servers are not rebuilt): messages,
// server settings, bank transfer, agency (telephone) trading and quotes.
using System;
using System.Windows.Forms;
using System.Xml;
using PluginInterface;

namespace TradePlugin
{
    /// <summary>Announcements (node "message"), shown in the frame's lower panel.</summary>
    public class Message : PluginBase
    {
        public override string Name { get { return "Message"; } }
        public override string Text { get { return "公告消息"; } }
        public override DisplayTypes DisplayType { get { return DisplayTypes.Embedded; } }

        protected override Form CreateForm()
        {
            ListBox list = new ListBox { Width = 500 };
            foreach (XmlNode node in LoadConfig().SelectNodes("Root/Messages/Message"))
                list.Items.Add(node.InnerText);
            return MakeForm("MessageForm", Text, list);
        }
    }

    /// <summary>Server settings (node "serverSet"): a dialog that chooses the current server.</summary>
    public class ServerSet : PluginBase
    {
        public override string Name { get { return "ServerSet"; } }
        public override string Text { get { return "服务器设置"; } }
        public override DisplayTypes DisplayType { get { return DisplayTypes.Dialogue; } }

        /// <summary>The servers are set before logging in; a logged-in user is told to log out first.</summary>
        public override Form GetForm(bool isLogin, ref string message)
        {
            if (isLogin)
            {
                message = "请注销后再设置服务器";
                return null;
            }
            return base.GetForm(isLogin, ref message);
        }

        protected override Form CreateForm()
        {
            XmlDocument doc = LoadConfig();
            ComboBox servers = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
            foreach (XmlNode server in doc.SelectNodes("Root/SimulateEnviroment/ConfigInfo/*/ServerInfo"))
                servers.Items.Add(server.SelectSingleNode("ServerName").InnerText);
            servers.SelectedIndex = 0;
            Form dialog = MakeForm("ServerSetForm", Text, servers);
            dialog.Controls[0].Controls.Add(MakeButton("确定", delegate
            {
                XmlNode server = doc.SelectNodes("Root/SimulateEnviroment/ConfigInfo/*/ServerInfo")[servers.SelectedIndex];
                bool netcom = server.ParentNode.Name == "AllNetcomServer";
                int index = 0;
                for (XmlNode previous = server.PreviousSibling; previous != null; previous = previous.PreviousSibling)
                    index++;
                doc.SelectSingleNode("Root/SimulateEnviroment/ConfigInfo/" + (netcom ? "CurNetcomServer" : "CurTelecomServer")).InnerText = index.ToString();
                doc.Save(ConfigFileName);
                Host.ConfigurationInfo.updateValue("Systems", "CurServer", netcom ? "1" : "0");
                dialog.DialogResult = DialogResult.OK;
            }));
            return dialog;
        }
    }

    /// <summary>Bank transfer, shown for clients (IdentityType "0").</summary>
    public class BankInterface : PluginBase
    {
        public override string Name { get { return "BankInterface"; } }
        public override string Text { get { return "银行转账"; } }

        protected override Form CreateForm()
        {
            return MakeForm("BankForm", Text, new Label { AutoSize = true, Text = "交易账号：" + Host.SysLogonInfo.TraderID });
        }
    }

    /// <summary>Agency (telephone) trading for members (IdentityType "1"); the customer logs on through Trade.</summary>
    public class AgencyTrade : PluginBase
    {
        public override string Name { get { return "AgencyTrade"; } }
        public override string Text { get { return "电话下单"; } }

        protected override Form CreateForm()
        {
            return MakeForm("TMainForm", Text, new Label { AutoSize = true, Text = "客户账号：" + Host.SysLogonInfo.AgencyNo },
                MakeButton("注销客户", delegate { CloseForm(); agencyLogout(); }));
        }
    }

    /// <summary>Quotes; the frame hands the arrow keys to its form.</summary>
    public class HQClient : PluginBase
    {
        public override string Name { get { return "HQClient"; } }
        public override string Text { get { return "行情"; } }

        protected override Form CreateForm()
        {
            return new HQClientForm();
        }
    }

    public class HQClientForm : Form
    {
        private readonly Label keyLabel = new Label { AutoSize = true, Location = new System.Drawing.Point(20, 20), Text = "行情：方向键翻看" };

        public HQClientForm()
        {
            Name = "HQClientForm";
            Text = "行情";
            Controls.Add(keyLabel);
            Shown += delegate { Focus(); };
            Click += delegate { Focus(); };
        }

        public void KDown(KeyEventArgs e)
        {
            keyLabel.Text = "按键：" + e.KeyCode;
        }
    }
}
