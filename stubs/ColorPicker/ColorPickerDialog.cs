// Stand-in for the ColorPicker library (ColorPickerDialog, served by no registry): it hands on to the
// WinForms colour dialog and keeps the colour's alpha.
using System;
using System.Windows.Forms;

namespace ColorPicker
{
    public sealed class ColorPickerDialog : IDisposable
    {
        private readonly ColorDialog dialog = new ColorDialog { FullOpen = true, AnyColor = true };

        public System.Drawing.Color SelectedColor { get; set; } = System.Drawing.Color.White;

        public DialogResult ShowDialog()
        {
            dialog.Color = SelectedColor;
            DialogResult result = dialog.ShowDialog();
            if (result == DialogResult.OK)
                SelectedColor = System.Drawing.Color.FromArgb(SelectedColor.A == 0 ? 255 : SelectedColor.A, dialog.Color);
            return result;
        }

        public void Dispose() => dialog.Dispose();
    }
}
