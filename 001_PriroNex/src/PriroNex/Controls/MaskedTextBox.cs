using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PriroNex.Controls
{
    /// <summary>
    /// A text box with a fixed input mask, e.g. "hh:mm:ss.fff" or "ii:ii:ii.iii": letters (and 0, 9, #)
    /// are digit slots, every other character is a literal. Typing overwrites the slots.
    /// </summary>
    public class MaskedTextBox : TextBox
    {
        private string mask = string.Empty;

        public MaskedTextBox()
        {
            DataObject.AddPastingHandler(this, (s, e) =>
            {
                if (mask.Length == 0) return;
                e.CancelCommand();
                if (e.DataObject.GetData(typeof(string)) is string text && Fits(text)) Text = text;
            });
        }

        public string InputMask
        {
            get => mask;
            set { mask = value ?? string.Empty; if (mask.Length != 0 && !Fits(Text)) Text = Blank(); }
        }

        private static bool IsSlot(char m) => char.IsLetter(m) || m == '0' || m == '9' || m == '#';

        private string Blank() => new string(mask.Select(m => IsSlot(m) ? '0' : m).ToArray());

        private bool Fits(string text) => text != null && text.Length == mask.Length && text.Select((c, i) => IsSlot(mask[i]) ? char.IsDigit(c) : c == mask[i]).All(ok => ok);

        private void Put(int pos, char c)
        {
            if (Text.Length != mask.Length) Text = Blank();
            Text = Text.Substring(0, pos) + c + Text.Substring(pos + 1);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (mask.Length == 0) { base.OnPreviewTextInput(e); return; }
            e.Handled = true;
            foreach (char c in e.Text.Where(char.IsDigit))
            {
                int pos = CaretIndex;
                while (pos < mask.Length && !IsSlot(mask[pos])) pos++;
                if (pos >= mask.Length) return;
                Put(pos, c);
                CaretIndex = pos + 1;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (mask.Length != 0 && (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Space))
            {
                e.Handled = true;
                int pos = e.Key == Key.Back ? CaretIndex - 1 : CaretIndex;
                while (pos >= 0 && pos < mask.Length && !IsSlot(mask[pos])) pos += e.Key == Key.Back ? -1 : 1;
                if (e.Key == Key.Space || pos < 0 || pos >= mask.Length) return;
                Put(pos, '0');
                CaretIndex = e.Key == Key.Back ? pos : pos + 1;
                return;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
