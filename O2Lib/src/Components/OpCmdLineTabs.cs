/*
 * Keeps every tab in the collection on one shared command-line configuration. Setting
 * CmdLineConfig pushes the new value into each existing tab, and NewTab gives the current value to
 * each tab that the subclass's NewOpCmdLine creates.
 */
using System;
using System.Windows;

namespace O2Lib.Components
{
    public abstract class OpCmdLineTabs<TTab> : UITabs<TTab> where TTab : OpCmdLine<CmdLine>, IUITab
    {
        private CmdLineConfig cmdLineConfig = CmdLineConfig.Zero;

        protected abstract TTab NewOpCmdLine();

        public CmdLineConfig CmdLineConfig
        {
            get { return cmdLineConfig; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                cmdLineConfig = value;

                foreach (var tab in Tabs)
                {
                    tab.Config = value;
                }
            }
        }

        protected override TTab NewTab()
        {
            var tab = NewOpCmdLine();
            tab.Config = cmdLineConfig;
            return tab;
        }
    }
}
