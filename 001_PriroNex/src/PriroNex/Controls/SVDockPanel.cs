/*
 * A panel control that docks its child controls to one side chosen by ControlDock. AddControl
 * always docks a new child to the left. The chosen side is applied to every child by SetDock,
 * which runs after ResetControl and whenever ControlDock changes after setup. The Objects list is
 * locked whenever it is read or written.
 */
using PriroNex.BaseClass;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PriroNex
{
    public class SVDockPanel : SVPanel
    {
        /// <summary>
        /// The change callback does nothing while firstTimeSetEvents is set. Otherwise it re-docks
        /// every existing child.
        /// </summary>
        public static DependencyProperty ControlDockProperty = DependencyProperty.Register("ControlDock",
            typeof(Dock), typeof(SVDockPanel), new FrameworkPropertyMetadata(Dock.Left, ControlDock_PropertyChanged));

        private bool disposed = false;

        private SVDockPanelProperty property;

        public SVDockPanel()
        {
            Title = MultiLang.ml.ml_string(332, "DockPanel");
            IsDock = true;
        }

        public override object GetProperty()
        {
            if (property == null)
            {
                property = new SVDockPanelProperty(this);
            }

            return property;
        }

        #region Property
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [DefaultValue(Dock.Left)]
        [MergableProperty(false)]
        [Bindable(true)]
        public Dock ControlDock
        {
            get
            {
                return (Dock)GetValue(ControlDockProperty);
            }
            set
            {
                SetValue(ControlDockProperty, value);
            }
        }

        private static void ControlDock_PropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs e)
        {
            SVDockPanel panel = dobj as SVDockPanel;

            if (panel != null)
            {
                if (panel.firstTimeSetEvents)
                    return;

                panel.SetDock();
            }
        }

        /// <summary>
        /// Only children that are SVUserControl get the DockPanel.Dock value. An empty panel
        /// returns at once.
        /// </summary>
        void SetDock()
        {
            if (!HasObjects)
                return;

            lock (Objects)
            {
                FrameworkElement obj;

                for (int index = 0; index < Objects.Count; index++)
                {
                    obj = Objects[index];

                    if (obj is SVUserControl)
                    {
                        DockPanel.SetDock(obj as SVUserControl, ControlDock);
                    }
                }
            }
        }
        #endregion

        #region Events

        public override void ResetControl(Visual containerVisual, bool updateText, bool isPlayWindow, bool fromFile)
        {
            base.ResetControl(containerVisual, updateText, isPlayWindow, fromFile);
            SetDock();
        }

        /// <summary>
        /// Off the UI thread the add is queued on the dispatcher, so the child is not yet in
        /// Objects when the call returns.
        /// </summary>
        public override void AddControl(SVUserControl uiElement)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() =>
                {
                    lock (Objects)
                    {
                        Objects.Add(uiElement);
                    }

                    DockPanel.SetDock(uiElement, Dock.Left);
                });
            }
            else
            {
                lock (Objects)
                {
                    Objects.Add(uiElement);
                }

                DockPanel.SetDock(uiElement, Dock.Left);
            }
        }
        #endregion

        /// <summary>
        /// Repeated calls do nothing. The cached property wrapper is disposed before the base
        /// class.
        /// </summary>
        public override void Dispose()
        {
            if (disposed)
                return;

            disposed = true;

            if (property != null)
            {
                property.Dispose();
            }
            property = null;

            base.Dispose();
        }
    }
}
