using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using PriroNex.BaseClass;

namespace PriroNex
{
    /// <summary>
    /// Helpers of the output windows and of the element trees.
    /// </summary>
    public static partial class GenericFunctions
    {
        /// <summary>Handles every pending operation of this thread's dispatcher queue.</summary>
        public static void DoEvents()
        {
            DoEvents2(DispatcherPriority.Background);
        }

        /// <summary>Takes the element and all its children off the database polling list (they no longer receive data).</summary>
        public static void RemoveDataFromPanel(SVUserControl control)
        {
            if (control == null)
                return;
            App.DatabaseView?.ControlList.Remove(control);
            foreach (FrameworkElement child in Children(control))
                RemoveDataFromPanel(child as SVUserControl);
        }

        /// <summary>Stops the page/update timers of every list in the element's tree.</summary>
        public static void StopListTimers(SVUserControl control)
        {
            if (control == null)
                return;
            if (control is SVListBase list)
                list.StopTimers();
            foreach (FrameworkElement child in Children(control))
                StopListTimers(child as SVUserControl);
        }

        /// <summary>A copy of the element's children (empty for an element without children).</summary>
        private static List<FrameworkElement> Children(SVUserControl control)
        {
            List<FrameworkElement> children = new List<FrameworkElement>();
            if (control.Objects != null)
                lock (control.Objects)
                {
                    for (int i = 0; i < control.Objects.Count; i++)
                        children.Add(control.Objects[i]);
                }
            return children;
        }

        /// <summary>The selected item among <paramref name="item"/> and its descendants, or null.</summary>
        public static SVTreeViewItem FindSelectedTreeViewItem(SVTreeViewItem item)
        {
            if (item == null || item.IsSelected)
                return item;
            foreach (SVTreeViewItem child in item.Items.OfType<SVTreeViewItem>())
            {
                SVTreeViewItem found = FindSelectedTreeViewItem(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>The element (searched through the children too) whose Reference is <paramref name="reference"/>, or null.</summary>
        public static SVUserControl FindReference(List<FrameworkElement> list, string reference)
        {
            foreach (SVUserControl control in list.OfType<SVUserControl>())
            {
                if (control.Reference == reference)
                    return control;
                SVUserControl found = FindReference(Children(control), reference);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Plays every element at the root of the preview tree, as its Play button does; with <paramref name="waitEach"/> each one
        /// is in the play window before the next is sent, so the play order follows the tree.
        /// </summary>
        public static void PlayAll(SVTreeViewItem root, bool async, bool waitEach)
        {
            foreach (SVTreeViewItem item in root.Items.OfType<SVTreeViewItem>().ToList())
            {
                SVUserControl control = item.SVUserControl;
                if (control == null || control.playDestroyButton == null)
                    continue;
                if (!waitEach)
                {
                    control.Play(control.playDestroyButton, async, null);
                    continue;
                }
                using (SemaphoreSlim signal = new SemaphoreSlim(0, 1))
                {
                    control.Play(control.playDestroyButton, async, signal);
                    Wait(signal);
                }
            }
        }
    }
}
