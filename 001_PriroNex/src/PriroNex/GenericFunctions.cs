using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PriroNex.BaseClass;

namespace PriroNex
{
    /// <summary>
    /// Helpers shared by the elements, the windows and the pages.
    /// </summary>
    public static partial class GenericFunctions
    {
        /// <summary>
        /// The first visual descendant of type T (named <paramref name="name"/> if given); templates not applied yet are applied.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent, string name = null) where T : DependencyObject
        {
            if (parent == null)
                return null;
            if (parent is FrameworkElement frameworkElement)
                frameworkElement.ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (name == null || (child is FrameworkElement fe && fe.Name == name)))
                    return found;
                found = FindVisualChild<T>(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Waits for <paramref name="signal"/>; on a dispatcher thread it keeps handling the queue meanwhile.</summary>
        public static void Wait(SemaphoreSlim signal)
        {
            bool pump = Dispatcher.FromThread(Thread.CurrentThread) != null;
            while (!signal.Wait(pump ? 1 : Timeout.Infinite))
            {
                if (App.Closing)
                    return;
                DoEvents2(DispatcherPriority.Background);
            }
        }

        /// <summary>Updates the database data of the element of <paramref name="item"/> and of all the elements below it.</summary>
        public static void UpdateAllDB(SVTreeViewItem item, bool forceUpdate = false)
        {
            if (item == null)
                return;
            item.SVUserControl?.UpdateDB(forceUpdate);
            foreach (object child in item.Items)
                UpdateAllDB(child as SVTreeViewItem, forceUpdate);
        }

        /// <summary>
        /// Shows the element of <paramref name="item"/> (unless <paramref name="onlyChildren"/>) and the elements below it that
        /// their parent animates; <paramref name="onlyWithoutTransition"/> limits it to elements without transition,
        /// <paramref name="skipMacroVisibility"/> leaves the elements driven by macros as they are.
        /// </summary>
        public static void ShowAll(TimeSpan time, SVTreeViewItem item, bool onlyChildren = false, bool onlyWithoutTransition = false, bool skipMacroVisibility = false)
        {
            if (item == null)
                return;
            SVUserControl control = item.SVUserControl;
            if (!onlyChildren && control != null)
            {
                if ((onlyWithoutTransition && control.Dispatcher.Invoke(() => control.TransitionIndex) != 0) || (skipMacroVisibility && control.MacroVisibility))
                    return;
                control.Show(TimeSpan.Zero, time);
            }
            if (control != null && !control.CheckIfAnimateChildren())
                return;
            foreach (object child in item.Items)
                ShowAll(time, child as SVTreeViewItem, false, onlyWithoutTransition, skipMacroVisibility);
        }

        /// <summary>
        /// Hides the element of <paramref name="item"/> (unless <paramref name="onlyChildren"/>) and all the elements below it;
        /// <paramref name="force"/> hides also the elements whose data condition keeps them visible.
        /// </summary>
        public static void HideAll(TimeSpan time, SVTreeViewItem item, bool onlyChildren = false, bool force = false, bool hideImmediatly = false, bool skipMacroVisibility = false)
        {
            if (item == null)
                return;
            SVUserControl control = item.SVUserControl;
            if (!onlyChildren && control != null && !(skipMacroVisibility && control.MacroVisibility))
                control.Hide(TimeSpan.Zero, time, force, hideImmediatly);
            foreach (object child in item.Items)
                HideAll(time, child as SVTreeViewItem, false, force, hideImmediatly, skipMacroVisibility);
        }

        /// <summary>The element named <paramref name="name"/> in <paramref name="list"/> or inside its panels, other than <paramref name="exclude"/>.</summary>
        public static FrameworkElement FindName(List<FrameworkElement> list, string name, SVUserControl exclude)
        {
            foreach (FrameworkElement element in list)
            {
                if (element == null || element == exclude)
                    continue;
                if (element.Name == name)
                    return element;
                if (element is SVUserControl control && control.HasObjects)
                {
                    FrameworkElement found = FindName(control.Objects.VirtualChildren, name, exclude);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads a time "[[h:]m:]s[.fff]" (point or comma before the fraction) into milliseconds.
        /// </summary>
        public static bool StringToTimeWithPoint(string text, out int value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            string[] parts = text.Trim().Replace(',', '.').Split(':');
            if (parts.Length > 3)
                return false;
            double total = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                bool last = i == parts.Length - 1;
                if (!double.TryParse(parts[i], last ? NumberStyles.AllowDecimalPoint : NumberStyles.None, CultureInfo.InvariantCulture, out double part))
                    return false;
                total = total * 60 + part;
            }
            value = (int)Math.Round(total * 1000);
            return true;
        }
    }
}
