/*
 * Stand-in for the DockPanelSuite theme packages (DockPanelSuite.ThemeVS2005 and the others), which
 * no package source here serves. DockPanelSuite 3.1.1 shows DockContent only when a theme is set on
 * the DockPanel; this theme's extender takes the factories of the library's own built-in default
 * theme (the internal WeifenLuo.WinFormsUI.Docking.DefaultTheme), read by reflection. The default
 * auto-hide strip fills the whole panel and relies on a window region Mono does not apply, so it is
 * kept hidden: nothing here is shown auto-hidden.
 */
using System;
using System.Reflection;

namespace WeifenLuo.WinFormsUI.Docking
{
    public class VS2005Theme : ThemeBase
    {
        public VS2005Theme()
        {
            Type type = typeof(ThemeBase).Assembly.GetType("WeifenLuo.WinFormsUI.Docking.DefaultTheme", true);
            ThemeBase builtIn = (ThemeBase)Activator.CreateInstance(type, true);
            foreach (PropertyInfo p in typeof(DockPanelExtender).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.Name.EndsWith("Factory") && p.CanRead && p.CanWrite)
                {
                    object factory = p.GetValue(builtIn.Extender, null);
                    if (factory != null)
                        p.SetValue(Extender, factory, null);
                }
            }
            Extender.AutoHideStripFactory = new HiddenAutoHideStripFactory(Extender.AutoHideStripFactory);
        }

        private class HiddenAutoHideStripFactory : DockPanelExtender.IAutoHideStripFactory
        {
            private DockPanelExtender.IAutoHideStripFactory builtIn;

            public HiddenAutoHideStripFactory(DockPanelExtender.IAutoHideStripFactory builtIn)
            {
                this.builtIn = builtIn;
            }

            public AutoHideStripBase CreateAutoHideStrip(DockPanel panel)
            {
                AutoHideStripBase strip = builtIn.CreateAutoHideStrip(panel);
                strip.Visible = false;
                return strip;
            }
        }
    }
}
