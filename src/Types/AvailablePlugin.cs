/*
 * Pairs a loaded plugin instance with the path of the assembly it came from; they start as null
 * and an empty string until assigned.
 */
using PluginInterface;

namespace SysFrame.Types
{
    /// <summary>
    /// Summary description for AvailablePlugin.
    /// </summary>
    public class AvailablePlugin
    {
        private IPlugin myInstance = null;
        private string myAssemblyPath = "";

        public IPlugin Instance
        {
            get { return myInstance; }
            set { myInstance = value; }
        }

        public string AssemblyPath
        {
            get { return myAssemblyPath; }
            set { myAssemblyPath = value; }
        }
    }
}
