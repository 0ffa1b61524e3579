/*
 * A confirmation window that shows a macro's string in a label and keeps the macro value and
 * string for the caller. OK and Cancel both close the window, and they record in Result whether
 * the user confirmed.
 */
using System.Windows;

namespace PriroNex
{
    /// <summary>
    /// Interaction logic for MacroBox.xaml
    /// </summary>
    public partial class MacroBox : Window
    {
        public MacroEnum Macro;
        public string MacroString;
        /// <summary>
        /// Stays false unless ConfirmResult runs, so closing the window from its title bar reads as
        /// cancelled.
        /// </summary>
        public bool Result;
 
        public MacroBox()
        {
            InitializeComponent();
            

            Closed += this.MacroBox_Closed;
        }

        public MacroBox(MacroEnum macro,string macroString)
        {
            InitializeComponent();
            Macro = macro;
            MacroString = macroString;
            labelMacro.Content = macroString;

            
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            ConfirmResult();
        }

       
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CancelResult();
        }

        public void MacroBox_Closed(object sender, System.EventArgs e)
        {
            // The handler detaches itself, so it runs at most once.
            this.Closed -= this.MacroBox_Closed;
        }

        public void CancelResult()
        {
            Result = false;
            Close();
        }

        public void ConfirmResult()
        {
            Result = true;
            Close();
        }

    }
}
