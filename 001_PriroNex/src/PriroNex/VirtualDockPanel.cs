using PriroNex.BaseClass;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PriroNex
{
    // Row panel of a list in PageAutoSize mode: rows are docked from the top in list order, each as tall as its
    // content, collapsed rows take no room, so the panel (and the list bound to its ActualHeight) fits the page shown.
    public class VirtualDockPanel : DockPanel, IVirtualPanel
    {
        private List<FrameworkElement> _virtualChildren = new List<FrameworkElement>();
        public List<FrameworkElement> VirtualChildren { get { return _virtualChildren; } }
        public bool EnableCheck { get; set; }
        public bool IsReadOnly { get { return false; } }
        public int Count { get { return _virtualChildren.Count; } }

        public VirtualDockPanel()
        {
            LastChildFill = false;
        }

        public FrameworkElement this[int index]
        {
            get { return _virtualChildren[index]; }
            set { _virtualChildren[index] = value; }
        }

        public void Add(FrameworkElement item) { AddElement(item); }
        public void AddElement(FrameworkElement element) { InsertElement(_virtualChildren.Count, element); }
        public void Insert(int index, FrameworkElement item) { InsertElement(index, item); }

        public void InsertElement(int index, FrameworkElement element)
        {
            if (!_virtualChildren.Contains(element))
                _virtualChildren.Insert(Math.Min(index, _virtualChildren.Count), element);
            if (!Children.Contains(element))
            {
                SetDock(element, Dock.Top);
                Children.Insert(Math.Min(_virtualChildren.IndexOf(element), Children.Count), element);
            }
        }

        public bool Contains(FrameworkElement element) { return _virtualChildren.Contains(element); }
        public int IndexOf(FrameworkElement item) { return _virtualChildren.IndexOf(item); }
        public void CopyTo(FrameworkElement[] array, int arrayIndex) { _virtualChildren.CopyTo(array, arrayIndex); }
        public IEnumerator<FrameworkElement> GetEnumerator() { return _virtualChildren.GetEnumerator(); }
        public void Clear() { RemoveAllElement(); }
        public bool Remove(FrameworkElement item) { RemoveElement(item); return true; }
        public void RemoveAt(int index) { RemoveElementAt(index); }

        public void RemoveElementAt(int index)
        {
            if (index < _virtualChildren.Count)
                RemoveElement(_virtualChildren[index]);
        }

        public void RemoveElement(FrameworkElement element)
        {
            Disconnect(element);
            (element as SVUserControl)?.Dispose();
        }

        public void RemoveAllElement()
        {
            foreach (FrameworkElement item in _virtualChildren)
                (item as SVUserControl)?.Dispose();
            _virtualChildren.Clear();
            Children.Clear();
        }

        public bool Disconnect(FrameworkElement item)
        {
            _virtualChildren.Remove(item);
            Children.Remove(item);
            return true;
        }

        public void MoveTo(FrameworkElement item, int index)
        {
            Disconnect(item);
            InsertElement(index, item);
        }

        public void SetIsHitTestVisible(bool value) { IsHitTestVisible = value; }

        public void Dispose() { _virtualChildren = null; }
    }
}
