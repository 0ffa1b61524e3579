using System;
using System.ComponentModel;

namespace PriroNex.Class
{
    /// <summary>
    /// One live data value (a field of the timing records, a list cell, a database cell). It lives in App.ResourceData and
    /// in the application resources; the elements hook PropertyChanged ("Text", "Value") to show it.
    /// </summary>
    public class DataElabItem : INotifyPropertyChanged
    {
        private string _text = string.Empty;
        private string _lastText = string.Empty;
        private int? _value;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The data name (a DataElab.DataType name, or the "DatabaseCell..." name of an element's own cell).</summary>
        public string Name { get; private set; } = string.Empty;

        /// <summary>The data type of the name (an element's own "DatabaseCell..." cell is DatabaseCell).</summary>
        public DataElab.DataType DataType => Name.StartsWith("DatabaseCell") ? DataElab.DataType.DatabaseCell
            : Enum.TryParse(Name, out DataElab.DataType type) ? type : default;

        /// <summary>The name shown in the Designer (the name itself when it has no display text).</summary>
        public string DataName => Enum.TryParse(Name, out DataElab.DataType type) && DataElab.GetTypeDataControlString(type) is { Length: > 0 } text ? text : Name;

        /// <summary>Place in the Designer's data list.</summary>
        public int Order => Enum.TryParse("Order" + Name, out DataElab.OrderDataType order) ? (int)order : int.MaxValue;

        public DataFormatType DataFormat { get; set; }

        /// <summary>Set for the caption data (the data of the caption/request list).</summary>
        public bool CaptionData { get; set; }

        /// <summary>Natural alignment of the value (numbers and times right).</summary>
        public Alignment Alignment { get; set; }

        public bool OnlyFalcon { get; set; }

        public bool OnlyDiving { get; set; }

        /// <summary>Helper item that the Designer does not offer as a data type.</summary>
        public bool OnlyAuxsiliary { get; set; }

        public string Text
        {
            get { return _text; }
            set
            {
                value ??= string.Empty;
                if (_text == value)
                    return;
                if (_text.Length != 0)
                    _lastText = _text;
                _text = value;
                OnPropertyChanged("Text");
            }
        }

        public int? Value
        {
            get { return _value; }
            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>Sets the name and what follows from it (format, alignment, caption, Designer filters).</summary>
        public void SetDataName(string name)
        {
            Name = name ?? string.Empty;
            string b = (Name.EndsWith("Blue") ? Name.Substring(0, Name.Length - 4) : Name).TrimEnd('1', '2', '3', '4');
            if (b.EndsWith("Cell") || b.StartsWith("DatabaseCell") || b.EndsWith("Milliseconds"))
                DataFormat = DataFormatType.None;
            else if (b.EndsWith("Time") || b.Contains("Gap") || b.Contains("Countdown"))
                DataFormat = DataFormatType.Time;
            else if (b.Contains("Num") || b.EndsWith("Rank") || b.EndsWith("Order") || b.EndsWith("Lap") || b.EndsWith("Laps") || b == "Run" || b == "SwimLength")
                DataFormat = DataFormatType.Number;
            else if (b.StartsWith("Velocita") || b.StartsWith("Penalty"))
                DataFormat = DataFormatType.Decimal;
            else
                DataFormat = DataFormatType.String;
            Alignment = DataFormat == DataFormatType.String || DataFormat == DataFormatType.None ? Alignment.Left : Alignment.Right;
            CaptionData = Name.StartsWith("Caption");
            OnlyDiving = Name.StartsWith("Dive");
            OnlyAuxsiliary = !Enum.IsDefined(typeof(DataElab.DataType), Name);
        }

        /// <summary>Forgets the value without notifying, so the next assignment is notified even if equal.</summary>
        public void ResetValue()
        {
            _text = _lastText = string.Empty;
            _value = null;
        }

        /// <summary>Restores the last non-empty text (after a list was cleared).</summary>
        public void RecoveryValue()
        {
            if (_lastText.Length != 0)
                Text = _lastText;
        }

        public override string ToString()
        {
            return _value.HasValue && _text.Length == 0 ? _value.Value.ToString() : _text;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
