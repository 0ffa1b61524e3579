// Stand-in for SVPropertyGrid (the maker's property grid library, served by no registry): the property
// items. Each item has a parameterless constructor, because the program copies items by reflection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;

namespace SVPropertyGrid
{
    /// <summary>One row of the grid: a label (Text), a key (Tag) and the category it is shown under.</summary>
    public class PropertyItemGeneric
    {
        public PropertyItemGeneric() { }
        public PropertyItemGeneric(string text) { Text = text; }
        public string Text { get; set; }
        public string Tag { get; set; }
        public string CategoryKey { get; set; }
        public bool ShowExpandButton { get; set; }
        public virtual string ValueString => string.Empty;
    }

    /// <summary>A category heading; items name it through their CategoryKey.</summary>
    public class PropertyItemCategory : PropertyItemGeneric
    {
        public PropertyItemCategory() { }
        public PropertyItemCategory(string text) : base(text) { CategoryKey = text; }
    }

    public class PropertyItemString : PropertyItemGeneric
    {
        public delegate void ValueChangedHandle(object sender, string value);
        public event ValueChangedHandle ValueChanged;
        public PropertyItemString() { }
        public PropertyItemString(string text, string value) : base(text) { Value = value; }
        public string Value { get; set; }
        public override string ValueString => Value ?? string.Empty;
        internal virtual void Change(string value) { Value = value; ValueChanged?.Invoke(this, value); }
    }

    /// <summary>A multi-line text.</summary>
    public class PropertyItemMemo : PropertyItemString
    {
        public PropertyItemMemo() { }
        public PropertyItemMemo(string text, string value) : base(text, value) { }
    }

    /// <summary>A file path, chosen with an open-file dialog.</summary>
    public class PropertyItemFile : PropertyItemString
    {
        public PropertyItemFile() { }
        public PropertyItemFile(string text, string value) : base(text, value) { }
        public string Filter { get; set; } = "All files (*.*)|*.*";
        public int FilterIndex { get; set; }
    }

    /// <summary>A folder path, chosen with a folder dialog.</summary>
    public class PropertyItemDirectory : PropertyItemString
    {
        public PropertyItemDirectory() { }
        public PropertyItemDirectory(string text, string value) : base(text, value) { }
    }

    /// <summary>A XAML template file; the grid offers to open it (OpenTemplateButtonPressed).</summary>
    public class PropertyItemTemplate : PropertyItemString
    {
        public PropertyItemTemplate() { }
        public PropertyItemTemplate(string text, string value) : base(text, value) { }
    }

    /// <summary>A choice among the entries of a '|'-separated list (or a list of strings).</summary>
    public class PropertyItemDropDownList : PropertyItemString
    {
        internal List<string> choices = new List<string>();
        public PropertyItemDropDownList() { }
        public PropertyItemDropDownList(string text, string value, string list)
            : this(text, value, new List<string>((list ?? string.Empty).Split('|'))) { }
        public PropertyItemDropDownList(string text, string value, List<string> list) : base(text, value)
        {
            choices = new List<string>(list ?? new List<string>());
            ValueIndex = choices.IndexOf(value);
        }
        public int ValueIndex { get; set; } = -1;
        internal void Select(int index) { ValueIndex = index; Change(choices[index]); }
    }

    public class PropertyItemInt32 : PropertyItemGeneric
    {
        public delegate void ValueChangedHandle(object sender, int value);
        public event ValueChangedHandle ValueChanged;
        public PropertyItemInt32() { }
        public PropertyItemInt32(string text, int value) : base(text) { Value = value; }
        public int Value { get; set; }
        public override string ValueString => Value.ToString(CultureInfo.CurrentCulture);
        internal void Change(int value) { Value = value; ValueChanged?.Invoke(this, value); }
    }

    public class PropertyItemDouble : PropertyItemGeneric
    {
        public delegate void ValueChangedHandle(object sender, double value);
        public event ValueChangedHandle ValueChanged;
        public PropertyItemDouble() { }
        public PropertyItemDouble(string text, double value) : base(text) { Value = value; }
        public double Value { get; set; }
        public override string ValueString => Value.ToString(CultureInfo.CurrentCulture);
        internal void Change(double value) { Value = value; ValueChanged?.Invoke(this, value); }
    }

    public class PropertyItemBoolean : PropertyItemGeneric
    {
        public delegate void ValueChangedHandle(object sender, bool value);
        public event ValueChangedHandle ValueChanged;
        public PropertyItemBoolean() { }
        public PropertyItemBoolean(string text, bool value) : base(text) { Value = value; }
        public bool Value { get; set; }
        public override string ValueString => Value.ToString();
        internal void Change(bool value) { Value = value; ValueChanged?.Invoke(this, value); }
    }

    public class PropertyItemColor : PropertyItemGeneric
    {
        public delegate void ValueChangedHandle(object sender, System.Drawing.Color value);
        public event ValueChangedHandle ValueChanged;
        public PropertyItemColor() { }
        public PropertyItemColor(string text, System.Drawing.Color value) : base(text) { Value = value; }
        public System.Drawing.Color Value { get; set; }
        public override string ValueString => $"#{Value.A:X2}{Value.R:X2}{Value.G:X2}{Value.B:X2}";
        internal void Change(System.Drawing.Color value) { Value = value; ValueChanged?.Invoke(this, value); }
    }

    /// <summary>An image file; Value is the loaded image, FileName its path, Changed tells an edit happened.</summary>
    public class PropertyItemImage : PropertyItemGeneric
    {
        public delegate void ValueChangedHandle(object sender, string fileName);
        public event ValueChangedHandle ValueChanged;
        public PropertyItemImage() { }
        public PropertyItemImage(string text, ImageSource value, string fileName) : base(text) { Value = value; FileName = fileName; }
        public ImageSource Value { get; set; }
        public string FileName { get; set; }
        public bool Changed { get; set; }
        public override string ValueString => FileName ?? string.Empty;
        internal void Change(string fileName, ImageSource image)
        {
            FileName = fileName; Value = image; Changed = true;
            ValueChanged?.Invoke(this, fileName);
        }
    }
}
