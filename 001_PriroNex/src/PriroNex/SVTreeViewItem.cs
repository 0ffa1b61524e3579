/*
 * Tree node that holds a link to one SVUserControl plus two boolean dependency properties, one for
 * whether that control is visible and one for whether it is blocked. Clear detaches the node from
 * its data context, header template and control.
 */
using PriroNex.BaseClass;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PriroNex
{
    public class SVTreeViewItem : TreeViewItem
    {
        private SVUserControl _SVUserControl;
        public int Index { get { return _index; } set { _index = value; } }
        /// <summary>
        /// Starts at 1, not 0, and nothing in this class changes it, so callers assign the value.
        /// </summary>
        private int _index = 1;
        /// <summary>
        /// Both flags default to false and are dependency properties, so they can take part in WPF
        /// bindings and styles.
        /// </summary>
        public static DependencyProperty IsControlVisibleProperty = DependencyProperty.Register("IsControlVisible", typeof(bool), typeof(SVTreeViewItem), new FrameworkPropertyMetadata(false));
        public static DependencyProperty IsControlBlockedProperty = DependencyProperty.Register("IsControlBlocked", typeof(bool), typeof(SVTreeViewItem), new FrameworkPropertyMetadata(false));

        public SVTreeViewItem()
        {
            _SVUserControl = null;
        }

        /// <summary>
        /// Leaves Index and both flags unchanged; only the context, the template and the control
        /// link are reset.
        /// </summary>
        public void Clear()
        {
            DataContext = null;
            HeaderTemplate = null;
            _SVUserControl = null;
        }

        /// <summary>
        /// These attributes are design-time hints that hide the flag from serialization, merging
        /// and binding in designers; they do not change its runtime value.
        /// </summary>
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(false)]
        public bool IsControlVisible
        {
            get { return (bool)GetValue(IsControlVisibleProperty); }
            set { SetValue(IsControlVisibleProperty, value); }
        }

        ///
        /// Mark as blocked and cannot be moved or deleted
        /// 
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.DefaultValueAttribute(false)]
        [System.ComponentModel.MergablePropertyAttribute(false)]
        [System.ComponentModel.BindableAttribute(false)]
        public bool IsControlBlocked
        {
            get { return (bool)GetValue(IsControlBlockedProperty); }
            set { SetValue(IsControlBlockedProperty, value); }
        }

        public SVUserControl SVUserControl
        {
            get
            {
                return _SVUserControl;
            }
            set
            {
                _SVUserControl = value;
            }
        }
    }
}
