using System;
using System.Windows;
using System.Windows.Controls;

namespace PriroNex.BaseClass
{
    public static class Enumeratori
    {
        // Position of a property inside its category of the property grid (lower first)
        [AttributeUsage(AttributeTargets.Property)]
        public class PropertyOrderAttribute : Attribute
        {
            public int Order { get; }
            public PropertyOrderAttribute(int order) { Order = order; }
        }

        // Property grid editor: a combo box with the values of the edited enum
        public class ComboboxUC : ComboBox
        {
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ComboboxUC),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ComboboxUC)d).ShowValue(e.NewValue)));

            public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

            void ShowValue(object value)
            {
                if (value is Enum && ItemsSource == null)
                    ItemsSource = Enum.GetValues(value.GetType());
                SelectedItem = value;
            }

            protected override void OnSelectionChanged(SelectionChangedEventArgs e)
            {
                base.OnSelectionChanged(e);
                if (SelectedItem != null)
                    Value = SelectedItem;
            }
        }

        // Property grid editor of a condition ("> 3", "= A || = B", "&" for and), checked by SVUserControl.ChechCondition
        public class ConditionEditorUC : TextBox
        {
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(ConditionEditorUC),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ConditionEditorUC)d).Text = (string)e.NewValue ?? string.Empty));

            public string Value { get => (string)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

            protected override void OnTextChanged(TextChangedEventArgs e)
            {
                base.OnTextChanged(e);
                Value = Text;
            }
        }
    }
}
