/*
 * Carries the details of a control being added as an event payload: the new element, its parent,
 * selection, root and file-origin flags, an SVTreeViewItem, a SemaphoreSlim and an optional index.
 * Every value is set once in the constructor and exposed only through getters, so handlers can
 * read but not reassign them.
 */
using System;
using System.Windows;

namespace PriroNex
{
    public class EventArgsControlAdded : EventArgs
    {
        private FrameworkElement                        _uiElement;
        private FrameworkElement                        _parent;
        private bool                                    _selectControl;
        private bool                                    _rootControl;
        private SVTreeViewItem                          _oldItem;
        private bool                                    _fromFile;
        private System.Threading.SemaphoreSlim          _signal;
        private int?                                    _oldIndex;


        /// <summary>
        /// The parent comes before the element in the parameter list. Each argument is stored as
        /// passed, with no null checks, and a call that omits oldIndex leaves OldIndex without a
        /// value.
        /// </summary>
        public EventArgsControlAdded(FrameworkElement parent, FrameworkElement uiElement, bool selectControl, bool rootControl, SVTreeViewItem oldItem, bool fromFile, System.Threading.SemaphoreSlim signal, int? oldIndex = null)
        {
            _uiElement = uiElement;
            _parent = parent;
            _selectControl = selectControl;
            _rootControl = rootControl;
            _oldItem = oldItem;
            _fromFile = fromFile;
            _signal = signal;
            _oldIndex = oldIndex;
        }

        public FrameworkElement UIElement
        {
            get { return _uiElement; }
        }

        public FrameworkElement Parent
        {
            get { return _parent; }
        }

        public bool SelectControl
        {
            get { return _selectControl; }
        }

        public bool RootControl
        {
            get { return _rootControl; }
        }

        public SVTreeViewItem OldItem
        {
            get { return _oldItem; }
        }

        public bool FromFile
        {
            get { return _fromFile; }
        }

        /// <summary>
        /// The semaphore reference is passed through unchanged, so the code that raises the event
        /// and its handlers share one instance.
        /// </summary>
        public System.Threading.SemaphoreSlim Signal
        {
            get { return _signal; }
        }

        public int? OldIndex
        {
            get { return _oldIndex; }
        }
    }
}
