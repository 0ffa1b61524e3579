/*
 * A WPF Canvas that keeps its own ordered list of elements next to the panel's real Children, and
 * exposes that list as an IList of FrameworkElement. Add and AddElement place an element in the
 * list by ascending ZIndex, while Insert and MoveTo place it by position; all of them then put it
 * into Children if it is not there already. For SVUserControl elements, a weak VisibilityChanged
 * handler is registered on add, and the Remove methods unregister it and dispose the control. The
 * indexer, Count, IndexOf and enumeration read only the ordered list.
 */
using PriroNex.BaseClass;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PriroNex
{
    public class VirtualCanvas : Canvas, IList<FrameworkElement>, IVirtualPanel
    {
        public List<FrameworkElement> VirtualChildren { get { return _virtualChildren; } }
        /// <summary>
        /// Dispose sets this to null, so any member that reads it afterwards meets a null
        /// reference.
        /// </summary>
        private List<FrameworkElement> _virtualChildren = new List<FrameworkElement>();

        public bool _enableCheck;
        public bool EnableCheck { get { return _enableCheck; } set { _enableCheck = value; } }

        public VirtualCanvas()
        {
        }

        /// <summary>
        /// The setter replaces only the list entry; Children and any visibility handler are left
        /// unchanged.
        /// </summary>
        public FrameworkElement this[int index]
        {
            get
            {
                return _virtualChildren[index];
            }
            set
            {
                _virtualChildren[index] = value;
            }
        }

        public int Count
        {
            get
            {
                return _virtualChildren.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Add(System.Windows.FrameworkElement item)
        {
            AddElement(item);
        }

        public void Clear()
        {
            RemoveAllElement();
        }

        public void CopyTo(System.Windows.FrameworkElement[] array, int arrayIndex)
        {
            _virtualChildren.CopyTo(array, arrayIndex);
        }

        public IEnumerator<System.Windows.FrameworkElement> GetEnumerator()
        {
            return _virtualChildren.GetEnumerator();
        }

        public int IndexOf(System.Windows.FrameworkElement item)
        {
            return _virtualChildren.IndexOf(item);
        }

        public void Insert(int index, System.Windows.FrameworkElement item)
        {
            InsertElement(index, item);
        }

        /// <summary>
        /// Returns true whether or not the item was in the list.
        /// </summary>
        public bool Remove(System.Windows.FrameworkElement item)
        {
            RemoveElement(item);
            return true;
        }

        public void RemoveAt(int index)
        {
            RemoveElementAt(index);
        }

        /// <summary>
        /// Takes the item out of both collections but, unlike RemoveElement, keeps its visibility
        /// handler and does not dispose it.
        /// </summary>
        public bool Disconnect(FrameworkElement item)
        {
            _virtualChildren.Remove(item);
            this.Children.Remove(item);
            return true;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _virtualChildren.GetEnumerator();
        }

        //
        // IVirtualPanel interface support 
        //
        public void AddElement(FrameworkElement element)
        {
            if (element is SVUserControl)
            {
                // The handler is tied weakly to this canvas as owner, and each VisibilityChanged
                // event calls CheckToAdd for the sender.
                ThreadedWeakEventManager.AddHandler<SVUserControl, VisibilityEventArgs>(this, element, "VisibilityChanged", Element_VisibleChanged);
            }

            AddToVirtualChildren(element);
            CheckToAdd(element);
        }

        private void Element_VisibleChanged(object? sender, VisibilityEventArgs e)
        {
            CheckToAdd(sender as FrameworkElement, e.Visibility);
        }

        public void InsertElement(int index, FrameworkElement element)
        {
            if (!Contains(element))
            {
                // An index at or past Count appends. If the element is already listed, the list is
                // not changed, but it is still checked against Children.
                if (index >= VirtualChildren.Count)
                    VirtualChildren.Add(element);
                else
                    VirtualChildren.Insert(index, element);
            }
            CheckToAdd(element);
        }

        /// <summary>
        /// Adds to Children only when missing, so repeated calls never create duplicates there; the
        /// order of Children follows the order of the calls, not ZIndex.
        /// </summary>
        private void CheckToAdd(FrameworkElement element, Visibility? visibility = null)
        {
            if (!Children.Contains(element))
            {
                Children.Add(element);
            }
        }

        private void AddToVirtualChildren(System.Windows.FrameworkElement element)
        {
            // sort in virtual children (virtual canvas)
            int zIndex = Canvas.GetZIndex(element);
            // The element goes before the first entry with a strictly greater ZIndex. For example,
            // with existing ZIndex values 0, 0 and 2, a new element with ZIndex 1 is inserted at
            // index 2. A new element with ZIndex 0 lands after both zeros, so equal values keep
            // their insertion order.
            for (int i = 0; i < VirtualChildren.Count; i++)
            {
                if (zIndex < Canvas.GetZIndex(VirtualChildren[i]))
                {
                    VirtualChildren.Insert(i, element);
                    return;
                }
            }
            VirtualChildren.Add(element);
        }

        public bool Contains(FrameworkElement element)
        {
            return VirtualChildren.Contains(element);
        }

        public void RemoveElement(FrameworkElement element)
        {
            if(element is SVUserControl)
            {
                ThreadedWeakEventManager.RemoveHandler<SVUserControl, VisibilityEventArgs>(this, element, "VisibilityChanged", Element_VisibleChanged);
                (element as SVUserControl).Dispose();
            }

            VirtualChildren.Remove(element);
            Children.Remove(element);
        }

        public void RemoveElementAt(int index)
        {
            // An index past the end returns silently, but a negative index throws from the list
            // indexer.
            if (index >= VirtualChildren.Count)
                return;

            FrameworkElement element = VirtualChildren[index];
            if (element == null)
                return;

            if (element is SVUserControl)
            {
                ThreadedWeakEventManager.RemoveHandler<SVUserControl, VisibilityEventArgs>(this, element, "VisibilityChanged", Element_VisibleChanged);
                (element as SVUserControl).Dispose();
            }
            // Removes by value, so the first equal entry is removed, which is the one just read at
            // index.
            VirtualChildren.Remove(element);
            Children.Remove(element);
        }

        public void RemoveAllElement()
        {
            // This loop only unregisters and disposes; both collections are cleared after it, so
            // the list is not changed during enumeration.
            foreach (FrameworkElement item in VirtualChildren)
            {
                if (item is SVUserControl)
                {
                    ThreadedWeakEventManager.RemoveHandler<SVUserControl, VisibilityEventArgs>(this, item, "VisibilityChanged", Element_VisibleChanged);
                    (item as SVUserControl).Dispose();
                }
            }
            VirtualChildren.Clear();
            Children.Clear();
        }

        public void SetIsHitTestVisible(bool value)
        {
            base.IsHitTestVisible = value;
        }

        public void MoveTo(System.Windows.FrameworkElement item, int index)
        {
            // The same index is used for both collections, so it must be valid in each; their
            // orders can differ.
            _virtualChildren.Remove(item);
            _virtualChildren.Insert(index, item);
            this.Children.Remove(item);
            this.Children.Insert(index, item);
        }

        public void Dispose()
        {
            // Only drops the list reference; Children, handlers and the child controls are left as
            // they are.
            _virtualChildren = null;
        }
    }
}
