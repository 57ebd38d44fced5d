// Stand-in for PluginInterface.dll, the contract between the frame and its plugins (the maker's
// library is not to be had). It holds the interfaces, data classes, enums and delegates that the
// frame and the stand-in plugins call; the host's work is SysFrame.PluginServices.
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

namespace PluginInterface
{
    public enum DisplayTypes { Model, Embedded, Dialogue, Browse }

    public enum PluginInfoType { FormOptions }

    public delegate void EventProgress(string strInfo, int val);
    public delegate void EventLogout();
    public delegate void EventLockTree(bool _lock);
    public delegate void EventAgencyLogout();
    public delegate void EventReLoad();
    public delegate void EventPlayMessage();
    public delegate void EventUnLock();

    public interface IPlugin
    {
        string Name { get; }
        string Text { get; }
        string Version { get; }
        bool IsEnable { get; }
        bool IsNeedLoad { get; }
        DisplayTypes DisplayType { get; }
        string IpAddress { get; }
        int Port { get; }
        string ConfigFileName { get; }
        IPluginHost Host { get; set; }

        void Initialize();
        void Dispose();
        void CloseForm();
        Form GetForm(bool isLogin, ref string message);
        bool Logon(ref string message);
        bool AgencyLogon(ref string message);
        bool ChangePassword(string oldPassword, string newPassword, ref string message);

        void SetProgressEvent(EventProgress progress);
        void SetMessageEvent(EventHandler message);
        void SetLogoutEvent(EventLogout logout);
        void SetLockTree(EventLockTree lockTree);
        void SetAgencyLogoutEvent(EventAgencyLogout agencyLogout);
        void SetReLoad(EventReLoad reLoad);
        void SetPlayMessage(EventPlayMessage playMessage);
    }

    public interface IPluginHost
    {
        Hashtable HtConfigInfo { get; }
        string IdentityType { get; set; }
        ConfigurationInfo ConfigurationInfo { get; }
        LogonInfo SysLogonInfo { get; }
        void SendPluginCommunicateInfo(PluginCommunicateInfo info);
    }

    public class LogonInfo
    {
        public string TraderID = "";
        public string Password = "";
        public string RegisterWord = "";
        public string VersionInfo = "";
        public string LastTime = "";
        public string LastIP = "";
        public string ChgPWD = "";
        public string AgencyNo = "";
        public string AgencyPhonePassword = "";
    }

    public class PluginConfigInfo
    {
        public XmlDocument XmlDoc = new XmlDocument();
    }

    public class PluginCommunicateInfo
    {
        public PluginInfoType InfoType;
        public string InfoName = "";
    }

    /// <summary>
    /// The system config file: one element a section, one child element a key, its text the value.
    /// </summary>
    public class ConfigurationInfo
    {
        private readonly string fileName;
        private readonly XmlDocument doc = new XmlDocument();
        private readonly Hashtable sections = new Hashtable();

        public ConfigurationInfo(string fileName)
        {
            this.fileName = fileName;
            doc.Load(fileName);
            foreach (XmlNode section in doc.DocumentElement.ChildNodes)
            {
                if (section.NodeType != XmlNodeType.Element)
                    continue;
                Hashtable values = new Hashtable();
                foreach (XmlNode key in section.ChildNodes)
                {
                    if (key.NodeType == XmlNodeType.Element)
                        values[key.Name] = key.InnerText;
                }
                sections[section.Name] = values;
            }
        }

        /// <summary>The section's keys and values, the same table each time; null if there is none.</summary>
        public Hashtable getSection(string name)
        {
            return (Hashtable)sections[name];
        }

        public void updateValue(string section, string key, string value)
        {
            lock (doc)
            {
                XmlNode sectionNode = doc.DocumentElement[section] ?? doc.DocumentElement.AppendChild(doc.CreateElement(section));
                XmlNode keyNode = sectionNode[key] ?? sectionNode.AppendChild(doc.CreateElement(key));
                keyNode.InnerText = value;
                doc.Save(fileName);
                if (sections[section] == null)
                    sections[section] = new Hashtable();
                ((Hashtable)sections[section])[key] = value;
            }
        }
    }
}
