/*
 * Stand-in for the DockPanelSuite theme packages (DockPanelSuite.ThemeVS2005 and the others), which
 * no package source here serves. DockPanelSuite 3.1.1 shows DockContent only when a theme is set on
 * the DockPanel; this theme's extender takes the factories of the library's own built-in default
 * theme (the internal WeifenLuo.WinFormsUI.Docking.DefaultTheme), read by reflection. The default
 * auto-hide strip fills the whole panel and relies on a window region Mono does not apply, so it is
 * kept hidden: nothing here is shown auto-hidden. The default pane strip draws no tabs (height 0, no
 * hit), so a plain strip of text tabs takes its place: a left click activates a tab and a right click
 * opens the content's tab menu, both done by the library's DockPaneStripBase.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;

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
            Extender.DockPaneStripFactory = new TabStripFactory();
        }

        private class TabStripFactory : DockPanelExtender.IDockPaneStripFactory
        {
            public DockPaneStripBase CreateDockPaneStrip(DockPane pane)
            {
                return new TabStrip(pane);
            }
        }

        private class TabStrip : DockPaneStripBase
        {
            public TabStrip(DockPane pane) : base(pane)
            {
                SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
            }

            protected override int MeasureHeight()
            {
                return Tabs.Count > 0 ? Font.Height + 8 : 0;
            }

            protected override Rectangle GetTabBounds(Tab tab)
            {
                int x = 0;
                foreach (Tab t in Tabs)
                {
                    int w = Math.Min(TextRenderer.MeasureText(t.Content.DockHandler.TabText ?? "", Font).Width + 12, Math.Min(200, Width / Tabs.Count));
                    if (t == tab)
                        return new Rectangle(x, 0, w, Height);
                    x += w;
                }
                return Rectangle.Empty;
            }

            protected override int HitTest(Point point)
            {
                for (int i = 0; i < Tabs.Count; i++)
                    if (GetTabBounds(Tabs[i]).Contains(point))
                        return i;
                return -1;
            }

            protected override void EnsureTabVisible(IDockContent content)
            {
            }

            protected override void OnRefreshChanges()
            {
                Invalidate();
            }

            public override GraphicsPath GetOutline(int index)
            {
                GraphicsPath path = new GraphicsPath();
                path.AddRectangle(RectangleToScreen(GetTabBounds(Tabs[index])));
                return path;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                e.Graphics.Clear(SystemColors.Control);
                foreach (Tab t in Tabs)
                {
                    Rectangle r = GetTabBounds(t);
                    bool active = t.Content == DockPane.ActiveContent;
                    e.Graphics.FillRectangle(active ? SystemBrushes.Window : SystemBrushes.Control, r);
                    e.Graphics.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
                    TextRenderer.DrawText(e.Graphics, t.Content.DockHandler.TabText, Font, r, SystemColors.ControlText,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis);
                }
            }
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
