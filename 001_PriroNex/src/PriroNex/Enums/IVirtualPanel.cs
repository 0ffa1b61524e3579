/*
 * Defines a list-like container of FrameworkElements, with indexing, counting, adding, inserting,
 * removing, moving and copying of items. It also exposes a VirtualChildren list, hit-test and
 * check switches, disconnection and disposal. Pairs such as Add and AddElement, or Remove and
 * RemoveElement, are declared separately, so each implementation sets how the two members differ.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace PriroNex
{
    public interface IVirtualPanel
    {
        FrameworkElement this[int index] { get; set; }
        int Count { get; }
        bool EnableCheck { get; set; }
        bool IsReadOnly { get; }
        List<FrameworkElement> VirtualChildren { get; }

        void Add(FrameworkElement item);
        void AddElement(FrameworkElement element);
        void Clear();
        bool Contains(FrameworkElement element);
        void CopyTo(FrameworkElement[] array, int arrayIndex);
        IEnumerator<FrameworkElement> GetEnumerator();
        int IndexOf(FrameworkElement item);
        void Insert(int index, FrameworkElement item);
        void InsertElement(int index, FrameworkElement element);
        bool Remove(FrameworkElement item);
        void RemoveAllElement();
        void RemoveAt(int index);
        void RemoveElement(FrameworkElement element);
        void RemoveElementAt(int index);
        bool Disconnect(FrameworkElement item);
        void SetIsHitTestVisible(bool value);
        void MoveTo(FrameworkElement item, int index);
        void Dispose();
    }
}
