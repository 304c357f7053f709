// Stand-in of the phone's screen and touch, as text: it lists the current page's visible named elements with
// their values, list rows and the app bar, and finds what a tap, type or pick is meant for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneStub
{
    public static class Screen
    {
        /// <summary>Every element under this one, depth first, with whether it and its ancestors are visible.</summary>
        public static IEnumerable<Tuple<FrameworkElement, bool>> Walk(FrameworkElement e, bool visible = true)
        {
            visible = visible && e.Visibility == Visibility.Visible;
            yield return Tuple.Create(e, visible);
            var children = (e is Selector s && !(e is Pivot) ? s.rows.Cast<object>() : e.LogicalChildren()).Concat(e.extra);
            foreach (var c in children.OfType<FrameworkElement>())
                foreach (var d in Walk(c, visible)) yield return d;
        }

        internal static void RaiseLoaded(FrameworkElement root)
        {
            foreach (var e in Walk(root).ToList()) e.Item1.RaiseLoaded();
        }

        /// <summary>The texts a row or element shows, joined.</summary>
        public static string Texts(FrameworkElement e)
        {
            return string.Join(" | ", Walk(e).Where(t => t.Item2).Select(t => t.Item1.Show()).Where(v => !string.IsNullOrEmpty(v)));
        }

        /// <summary>The named element of the current page, or null.</summary>
        public static object Find(string name)
        {
            var page = Handset.Page;
            return page == null ? null : page.FindName(name);
        }

        /// <summary>The named element of the current page if the screen shows it (it and its parents visible), or null:
        /// a finger reaches nothing hidden.</summary>
        public static object Shown(string name)
        {
            var e = Find(name);
            return e != null && Walk(Handset.Page).Any(t => t.Item2 && t.Item1 == e) ? e : null;
        }

        public static string Render()
        {
            var page = Handset.Page;
            var sb = new StringBuilder();
            if (page == null) return "(no page)";
            sb.AppendLine("=== " + page.GetType().Name + (page.Tag != null ? " (" + page.Tag + ")" : "") + " ===");
            foreach (var t in Walk(page).Skip(1))
            {
                var e = t.Item1;
                if (!t.Item2 || string.IsNullOrEmpty(e.Name)) continue;
                if (e is Pivot pv)
                {
                    sb.AppendLine(e.Name + " [Pivot]: " + string.Join(" / ", pv.View.Select((h, i) => (i == pv.SelectedIndex ? "*" : "") + ((h as PivotItem)?.Header ?? h))));
                    continue;
                }
                if (e is Selector s)
                {
                    sb.AppendLine(e.Name + " [" + e.GetType().Name + "] selected " + s.SelectedIndex + ":");
                    for (int i = 0; i < s.View.Count; i++) sb.AppendLine("   " + i + ". " + s.ShowItem(i));
                    continue;
                }
                var v = e.Show();
                if (v == null && !(e is ButtonBase) && !(e is Image)) continue;
                sb.AppendLine(e.Name + " [" + e.GetType().Name + "]: " + v);
            }
            foreach (var t in Walk(page).Skip(1))
                if (t.Item2 && string.IsNullOrEmpty(t.Item1.Name) && t.Item1 is ButtonBase b && b.Content is string c && t.Item1.Parent is Panel && !InRow(t.Item1))
                    sb.AppendLine("(button) " + c);
            var bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                if (bar.Buttons.Count > 0) sb.AppendLine("app bar: " + string.Join(" | ", bar.Buttons.OfType<IApplicationBarMenuItem>().Select(Item)));
                if (bar.MenuItems.Count > 0) sb.AppendLine("menu: " + string.Join(" | ", bar.MenuItems.OfType<IApplicationBarMenuItem>().Select(Item)));
            }
            return sb.ToString().TrimEnd();
        }

        static bool InRow(FrameworkElement e)
        {
            for (var p = e.Parent; p != null; p = p.Parent) if (p is ItemsControl) return true;
            return false;
        }

        static string Item(IApplicationBarMenuItem m) { return m.IsEnabled ? m.Text : "(" + m.Text + ")"; }

        /// <summary>A tap: a shown named element, an app bar item by its text, or the n-th shown element or list row that shows this text.</summary>
        public static bool Tap(string target)
        {
            var page = Handset.Page;
            int nth = 1;
            int at = target.LastIndexOf('@');
            if (at > 0 && int.TryParse(target.Substring(at + 1), out var n)) { nth = n; target = target.Substring(0, at); }
            var bar = page.ApplicationBar;
            if (bar != null && bar.IsVisible)
                foreach (var m in bar.Buttons.OfType<ApplicationBarMenuItem>().Concat(bar.MenuItems.OfType<ApplicationBarMenuItem>()))
                    if (m.Text == target) { m.RaiseClick(); return true; }
            var named = Shown(target) as UIElement;
            if (named != null) return Press(named);
            foreach (var t in Walk(page))
            {
                if (!t.Item2) continue;
                var e = t.Item1;
                string shown = e is ContentControl cc ? cc.Content as string : e.Show();
                if (shown == target && (e is ButtonBase || e.HasTap) && --nth == 0) return Press(e);
            }
            return false;
        }

        static bool Press(UIElement e)
        {
            bool tapped = e.RaiseTap();
            if (e is ToggleButton tb) tb.IsChecked = tb.IsChecked != true;
            if (e is ButtonBase b) { if (b.IsEnabled) b.RaiseClick(); return true; }
            return tapped;
        }
    }
}
