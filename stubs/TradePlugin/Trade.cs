// Stand-in for the trading client plugin (node "timebargin"). The trading server is not rebuilt:
// the users are those of TradePlugin.xml, and the main form offers one button for each callback
// that the frame handed it.
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml;
using PluginInterface;

namespace TradePlugin
{
    public class Trade : PluginBase
    {
        private const string ConfigInfoPath = "Root/SimulateEnviroment/ConfigInfo";

        public override string Name { get { return "Trade"; } }
        public override string Text { get { return "网上交易"; } }
        public override bool IsNeedLoad { get { return true; } }

        /// <summary>The environment chosen in the login dialog (Systems/CurEnvironmentKey).</summary>
        public string Environment { get; private set; }

        /// <summary>Takes the current server from Systems/CurServer and the current telecom or netcom server of the config.</summary>
        public override void Initialize()
        {
            Hashtable systems = Host.ConfigurationInfo.getSection("Systems");
            Environment = (string)systems["CurEnvironmentKey"];
            bool netcom = (string)systems["CurServer"] == "1";
            XmlNode configInfo = ((PluginConfigInfo)Host.HtConfigInfo[Name]).XmlDoc.SelectSingleNode(ConfigInfoPath);
            int index = int.Parse(configInfo.SelectSingleNode(netcom ? "CurNetcomServer" : "CurTelecomServer").InnerText.Trim());
            XmlNode server = configInfo.SelectNodes((netcom ? "AllNetcomServer" : "AllTelecomServer") + "/ServerInfo")[index];
            IpAddress = server.SelectSingleNode("IPAddress").InnerText.Trim();
            Port = int.Parse(server.SelectSingleNode("Port").InnerText.Trim());
        }

        private XmlElement FindUser(XmlDocument doc, string traderId)
        {
            foreach (XmlElement user in doc.SelectNodes("Root/Users/User"))
            {
                if (user.GetAttribute("TraderID") == traderId)
                    return user;
            }
            return null;
        }

        public override bool Logon(ref string message)
        {
            LogonInfo logonInfo = Host.SysLogonInfo;
            XmlDocument doc = LoadConfig();
            XmlElement user = FindUser(doc, logonInfo.TraderID);
            if (user == null)
            {
                message = "登录失败！交易代码不存在！";
                return false;
            }
            if (user.GetAttribute("Password") != logonInfo.Password)
            {
                message = "登录失败！交易密码输入有误！";
                return false;
            }
            Host.IdentityType = user.GetAttribute("IdentityType");
            logonInfo.LastTime = user.GetAttribute("LastTime");
            logonInfo.LastIP = user.GetAttribute("LastIP");
            logonInfo.ChgPWD = user.GetAttribute("ChgPWD");
            user.SetAttribute("LastTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            user.SetAttribute("LastIP", LocalAddress());
            doc.Save(ConfigFileName);
            message = "登录成功";
            return true;
        }

        /// <summary>The address by which this machine reaches the trading server.</summary>
        private string LocalAddress()
        {
            try
            {
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(IpAddress, Port);
                    return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
                }
            }
            catch (SocketException)
            {
                return IpAddress;
            }
        }

        /// <summary>A member logs a customer on for telephone orders (the agency login dialog), against the customers of the config.</summary>
        public override bool AgencyLogon(ref string message)
        {
            LogonInfo logonInfo = Host.SysLogonInfo;
            foreach (XmlElement customer in LoadConfig().SelectNodes("Root/Customers/Customer"))
            {
                if (customer.GetAttribute("AgencyNo") != logonInfo.AgencyNo)
                    continue;
                if (customer.GetAttribute("PhonePassword") != logonInfo.AgencyPhonePassword)
                {
                    message = "登录失败！电话密码输入有误！";
                    return false;
                }
                message = "登录成功";
                return true;
            }
            message = "登录失败！客户账号不存在！";
            return false;
        }

        public override bool ChangePassword(string oldPassword, string newPassword, ref string message)
        {
            XmlDocument doc = LoadConfig();
            XmlElement user = FindUser(doc, Host.SysLogonInfo.TraderID);
            if (user == null || user.GetAttribute("Password") != oldPassword)
            {
                message = "原密码输入有误！";
                return false;
            }
            user.SetAttribute("Password", newPassword);
            user.SetAttribute("ChgPWD", "0");
            doc.Save(ConfigFileName);
            message = "密码修改成功！";
            return true;
        }

        /// <summary>The frame calls this on its loading worker: the form's data load, step by step.</summary>
        public override void SetProgressEvent(EventProgress progress)
        {
            base.SetProgressEvent(progress);
            string[] steps = { "正在连接交易服务器", "正在加载商品信息", "正在加载持仓信息", "正在加载委托信息" };
            for (int i = 0; i < steps.Length; i++)
                progress(steps[i] + "...", (i + 1) * 100 / (steps.Length + 1));
        }

        protected override Form CreateForm()
        {
            Label info = new Label { AutoSize = true, Text = string.Format("交易账号：{0}  环境：{1}  服务器：{2}:{3}", Host.SysLogonInfo.TraderID, Environment, IpAddress, Port) };
            return MakeForm("TMainForm", Text, info,
                MakeButton("新消息", delegate { playMessage(); }),
                MakeButton("系统消息", delegate { message(this, EventArgs.Empty); }),
                MakeButton("锁定", delegate { lockTree(false); }),
                MakeButton("解锁", delegate { lockTree(true); }),
                MakeButton("交易日变更", delegate { reLoad(); }),
                MakeButton("锁定交易窗口", delegate { Host.SendPluginCommunicateInfo(new PluginCommunicateInfo { InfoType = PluginInfoType.FormOptions, InfoName = "LockTradeForm" }); }),
                MakeButton("退出交易", delegate { logout(); }));
        }
    }
}
