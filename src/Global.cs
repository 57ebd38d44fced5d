/*
 * Holds process-wide static state: the plugin service, an argument table and custom display
 * properties, each created once with the type.
 */
using System.Collections;

namespace SysFrame
{
    public class Global
    {
        public Global() { ; }
        
        public static SysFrame.PluginServices Plugins = new PluginServices();
        public static Hashtable htArgs = new Hashtable();
        public static SysFrame.util.CustomProperties cProperties = new SysFrame.util.CustomProperties();
    }
}
