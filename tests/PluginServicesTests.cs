/*
 * Checks PluginServices directly, without starting the program's windows, through Global.Plugins:
 * plugin discovery and closing, and the system configuration sections with their write-through
 * saving.
 */
using System;
using System.Collections;
using System.Xml;
using PluginInterface;
using Xunit;

namespace SysFrame.Tests
{
    public class PluginServicesTests
    {
        [Fact]
        public void FindPluginsLoadsEachPluginOnceWhicheverWayTheFolderIsNamed()
        {
            using (new App())
            {
                // App has already loaded the plugins, so they are closed first to make this load
                // start from empty.
                Global.Plugins.ClosePlugins();
                Global.Plugins.FindPlugins("Plugins");
                Assert.Equal(6, Global.Plugins.AvailablePlugins.Count);
                IPlugin trade = Global.Plugins.AvailablePlugins.Find("Trade").Instance;
                Assert.Same(Global.Plugins, trade.Host);
                // The port comes from the Trade plugin's own config, which HtConfigInfo keeps
                // under the plugin name.
                Assert.Equal(18801, trade.Port);
                Assert.Equal("电信主站", ((PluginConfigInfo)Global.Plugins.HtConfigInfo["Trade"]).XmlDoc.SelectSingleNode("//ServerName").InnerText);

                // The same folder as an absolute path must not add duplicates or replace the
                // instances already loaded.
                Global.Plugins.FindPlugins(AppDomain.CurrentDomain.BaseDirectory + "\\Plugins");
                Assert.Equal(6, Global.Plugins.AvailablePlugins.Count);
                Assert.Same(trade, Global.Plugins.AvailablePlugins.Find("Trade").Instance);

                Global.Plugins.ClosePlugins();
                Assert.Empty(Global.Plugins.AvailablePlugins);
            }
        }

        [Fact]
        public void SystemConfigGivesItsSectionsAndSavesEachChangeAtOnce()
        {
            using (App app = new App())
            {
                // An unknown section gives null rather than an empty table.
                Assert.Null(Global.Plugins.ConfigurationInfo.getSection("NoSuchSection"));
                Hashtable systems = Global.Plugins.ConfigurationInfo.getSection("Systems");
                Assert.Equal("模拟环境:Simulate|实盘环境:Real", systems["Envrionment"]);
                app.Set("ReportUrl", "/other.html");
                // systems was fetched before the change, so the section table itself is updated in
                // place, and the file is saved at once.
                Assert.Equal("/other.html", systems["ReportUrl"]);
                XmlDocument saved = new XmlDocument();
                saved.Load("SysFrame.config");
                Assert.Equal("/other.html", saved.SelectSingleNode("//ReportUrl").InnerText);
            }
        }
    }
}
