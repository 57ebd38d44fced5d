/*
 * Event arguments that carry one PluginCommunicateInfo object, which is set in the constructor and
 * then exposed read-only.
 */
using System;

namespace SysFrame
{
    public class PluginCommunicateInfoEventArgs : EventArgs
    {
        private PluginInterface.PluginCommunicateInfo pluginCommunicateInfo = null;

        public PluginCommunicateInfoEventArgs(PluginInterface.PluginCommunicateInfo pluginCommunicateInfo)
        {
            this.pluginCommunicateInfo = pluginCommunicateInfo;
        }

        public PluginInterface.PluginCommunicateInfo PluginCommunicateInfo
        {
            get { return this.pluginCommunicateInfo; }
        }
    }
}
