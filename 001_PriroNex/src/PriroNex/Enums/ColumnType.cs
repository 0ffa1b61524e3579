/*
 * Lists column editor kinds, each stored in one byte.
 */
using System;
using System.Windows.Controls;

namespace PriroNex
{
    public enum ColumnType: byte
    {
        TextBox,
        CheckBox,
        ComboBox,
        DatePicker,
        MaskedTextBox,
        Index
    }
}
