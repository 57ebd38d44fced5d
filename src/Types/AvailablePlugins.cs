/*
 * Typed collection of AvailablePlugin entries built on CollectionBase, with a linear lookup that
 * matches either a plugin's Name or its assembly path.
 */
using System;
using System.Collections.Generic;

namespace SysFrame.Types
{
    public class AvailablePlugins : System.Collections.CollectionBase
    {
        public void Add(AvailablePlugin pluginToAdd)
        {
            this.List.Add(pluginToAdd);
        }
        public void Remove(AvailablePlugin pluginToRemove)
        {
            this.List.Remove(pluginToRemove);
        }
        /// <summary>
        /// Returns the first entry whose instance Name or AssemblyPath equals the argument exactly,
        /// case-sensitive; with no match it returns null, and any exception, such as an entry whose
        /// Instance is null, is logged and also yields null.
        /// </summary>
        public AvailablePlugin Find(string pluginNameOrPath)
        {
            AvailablePlugin availablePlugin = null;
            try
            {
                foreach (AvailablePlugin item in List)
                {
                    if (item.Instance.Name.Equals(pluginNameOrPath) || item.AssemblyPath.Equals(pluginNameOrPath))
                    {
                        availablePlugin = item;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                MELNOTOR.Log.Logger.wirte(MELNOTOR.Log.MsgType.Error, e.Message);
            }
            return availablePlugin;
        }
    }
}
