using System;
using System.Windows;
using System.Windows.Data;

namespace PriroNex.Class
{
    /// <summary>
    /// Utility class that notifies you of dependency property changes.
    /// </summary>
    /// <example>
    /// AvailableColours = a list of options bound to a combo box
    /// TextAreaBackground = the colour used for text area background. 
    /// 
    /// <code>
    ///   _propertyNotifier = new PropertyChangeNotifier(AddNoteTextArea, TextBox.BackgroundProperty);
    ///   _propertyNotifier.ValueChanged += OnBackgroundColourChanged;
    /// 
    ///   private void OnBackgroundColourChanged(object? sender, EventArgs e)
    ///   {
    ///       var c = ((TextBox)_propertyNotifier.PropertySource).Background as SolidColorBrush;
    ///       c.Color = AvailableColours;
    ///   }
    /// </code>
    /// </example>
    public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
    {
        /// <summary>
        /// Stores a weak pointer to the source dependency property.
        /// </summary>
        private WeakReference _propertySource;

        /// <summary>
        /// Instantiates a new instance of this class, and attaches it to
        /// the specified dependency property.
        /// </summary>
        /// <param name="propertySource">The object to monitor.</param>
        /// <param name="path">The name of the property to monitor on that object.</param>
        public PropertyChangeNotifier(DependencyObject propertySource, string path) : this(propertySource, new PropertyPath(path)) { }

        /// <summary>
        /// Instantiates a new instance of this class, and attaches it to
        /// the specified dependency property.
        /// </summary>
        /// <param name="propertySource">The object to monitor.</param>
        /// <param name="property">Dependency property identifier of the property to monitor.</param>
        public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property) : this(propertySource, new PropertyPath(property)) { }

        /// <summary>
        /// Instantiates a new instance of this class, and attaches it to
        /// the specified dependency property.
        /// </summary>
        /// <param name="propertySource">The object to monitor.</param>
        /// <param name="property">The path of the property to monitor on that object.</param>
        /// <remarks>You need a prefix to identify attached properties</remarks>
        public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
        {
            if (propertySource == null) throw new ArgumentNullException("propertySource");
            if (property == null) throw new ArgumentNullException("property");

            _propertySource = new WeakReference(propertySource);

            var b = new Binding();
            b.Path = property;
            b.Mode = BindingMode.OneWay;
            b.Source = propertySource;

            BindingOperations.SetBinding(this, ValueProperty, b);
        }

        /// <summary>
        /// Returns a reference to the object whose property we're monitoring.
        /// </summary>
        public DependencyObject PropertySource
        {
            get
            {
                try
                {
                    return _propertySource.IsAlive ? (_propertySource.Target as DependencyObject) : null;
                }
                catch { return null; }
            }
        }

        /// <summary>
        /// This dependency property is used as a proxy which allows us to get PropertyChanged events
        /// from the source object.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(object),
            typeof(PropertyChangeNotifier),
            new FrameworkPropertyMetadata(null, OnPropertyChanged));

        /// <summary>
        /// Returns / sets the value of the property
        /// </summary>
        [System.ComponentModel.Description("Returns / sets the value of the property")]
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.Bindable(true)]
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// This method is invoked when the watched dependency property changes, and
        /// allows us to raise the ValueChanged event.
        /// </summary>
        /// <param name="d">The owner of the property.</param>
        /// <param name="e">Arguments associated with the change.</param>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var n = (PropertyChangeNotifier)d;
            n.ValueChanged?.Invoke(n, EventArgs.Empty);
        }

        public event EventHandler ValueChanged;

        public void Dispose()
        {
            // remove the binding when it is no longer needed
            BindingOperations.ClearBinding(this, ValueProperty);
        }
    }
}
