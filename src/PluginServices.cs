using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using PluginInterface;
using SysFrame.Types;
using MELNOTOR.Log;

namespace SysFrame
{
    /// <summary>
    /// 插件宿主：查找、装载和关闭插件，保存系统配置、登录信息和资源
    /// </summary>
    public class PluginServices : IPluginHost
    {
        public const string ConfigFileName = "SysFrame.config";

        private AvailablePlugins colAvailablePlugins = new AvailablePlugins();
        private Hashtable htConfigInfo = new Hashtable();
        private LogonInfo sysLogonInfo = new LogonInfo();
        private ConfigurationInfo configurationInfo = new ConfigurationInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigFileName));
        private ResourceManager sysResourceManager = new ResourceManager("SysFrame.SysResource", typeof(PluginServices).Assembly);
        private ResourceManager pmesResourceManager = new ResourceManager("SysFrame.PMESResource", typeof(PluginServices).Assembly);

        public event EventHandler<PluginCommunicateInfoEventArgs> PluginCommunicateInfoEvent;

        public AvailablePlugins AvailablePlugins
        {
            get { return colAvailablePlugins; }
        }

        public Hashtable HtConfigInfo
        {
            get { return htConfigInfo; }
        }

        public LogonInfo SysLogonInfo
        {
            get { return sysLogonInfo; }
        }

        public ConfigurationInfo ConfigurationInfo
        {
            get { return configurationInfo; }
        }

        public ResourceManager SysResourceManager
        {
            get { return sysResourceManager; }
        }

        public ResourceManager PMESResourceManager
        {
            get { return pmesResourceManager; }
        }

        /// <summary>
        /// 身份类型："0" 客户，"1" 会员
        /// </summary>
        public string IdentityType { get; set; }

        public Icon SystemIcon { get; set; }

        public string SystemText { get; set; }

        public string SystamVersion { get; set; }

        /// <summary>
        /// 装载目录中每个程序集里的插件，已装载的程序集或同名插件不再装载
        /// </summary>
        public void FindPlugins(string path)
        {
            foreach (string fileName in Directory.GetFiles(path, "*.dll"))
            {
                string assemblyPath = Path.GetFullPath(fileName);
                if (colAvailablePlugins.Find(assemblyPath) != null)
                {
                    continue;
                }
                try
                {
                    Assembly pluginAssembly = Assembly.LoadFrom(assemblyPath);
                    foreach (Type pluginType in pluginAssembly.GetTypes())
                    {
                        if (pluginType.IsPublic && !pluginType.IsAbstract && typeof(IPlugin).IsAssignableFrom(pluginType))
                        {
                            AddPlugin(assemblyPath, (IPlugin)Activator.CreateInstance(pluginType));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.wirte(MsgType.Error, "装载插件失败" + assemblyPath + "：" + ex.Message);
                }
            }
        }

        private void AddPlugin(string assemblyPath, IPlugin plugin)
        {
            if (colAvailablePlugins.Find(plugin.Name) != null)
            {
                return;
            }
            plugin.Host = this;
            PluginConfigInfo configInfo = new PluginConfigInfo();
            configInfo.XmlDoc.Load(plugin.ConfigFileName);
            htConfigInfo[plugin.Name] = configInfo;
            plugin.Initialize();
            AvailablePlugin availablePlugin = new AvailablePlugin();
            availablePlugin.AssemblyPath = assemblyPath;
            availablePlugin.Instance = plugin;
            colAvailablePlugins.Add(availablePlugin);
        }

        /// <summary>
        /// 关闭所有插件并清空列表
        /// </summary>
        public void ClosePlugins()
        {
            foreach (AvailablePlugin availablePlugin in colAvailablePlugins)
            {
                try
                {
                    availablePlugin.Instance.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.wirte(ex);
                }
            }
            colAvailablePlugins.Clear();
        }

        public void SendPluginCommunicateInfo(PluginCommunicateInfo info)
        {
            EventHandler<PluginCommunicateInfoEventArgs> handler = PluginCommunicateInfoEvent;
            if (handler != null)
            {
                handler(this, new PluginCommunicateInfoEventArgs(info));
            }
        }
    }
}
