/*
 * A modal text-prompt window that shows a header and an editable text box, optionally prefilled
 * and in multiline mode. The OK button or the Enter key sets DialogResult to true and closes the
 * window, and Cancel sets it to false. The caller then reads the entered value through Text.
 * Setting DialogResult throws unless the window was opened with ShowDialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PriroNex
{
  
    public partial class InputBox : Window
    {
       

       
        /// <summary>
        /// The header text comes from MultiLang.ml.ml_string with id 348 and a default string, and
        /// the box starts empty and single-line.
        /// </summary>
        public InputBox()
        {
            InitializeComponent();
             
            header.Text = MultiLang.ml.ml_string(348,
                "Enter some text");

            Closed += this.InputBox_Closed;

        }



        /// <summary>
        /// Multiline mode wraps long lines, lets Enter insert line breaks, always shows a vertical
        /// scrollbar and makes the window 410 units tall.
        /// </summary>
        public InputBox(string headerText,bool isMultilines = false)
        {
            InitializeComponent();

            header.Text = headerText;
            if (isMultilines)
            {
                textBox.TextWrapping = TextWrapping.Wrap;
                textBox.AcceptsReturn = true;
                textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                textBox.VerticalAlignment = VerticalAlignment.Stretch;
                this.Height = 410;
            }

            Closed += this.InputBox_Closed;
        }


        /// <summary>
        /// Prefills the box and selects all of its text, so typing replaces the old value at once.
        /// The multiline setup matches the two-argument constructor.
        /// </summary>
        public InputBox(string headerText, string text, bool isMultilines = false)
        {
            InitializeComponent();

            header.Text = headerText;
            textBox.Text = text;
            textBox.SelectAll();
            if (isMultilines)
            {
                textBox.TextWrapping = TextWrapping.Wrap;
                textBox.AcceptsReturn = true;
                textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                textBox.VerticalAlignment = VerticalAlignment.Stretch;
                this.Height = 410;
            }

            Closed += this.InputBox_Closed;
        }


        /// <summary>
        /// Same as the three-argument constructor, but it also sets the window title.
        /// </summary>
        public InputBox(string title, string headerText, string text, bool isMultilines = false)
        {
            InitializeComponent();

            header.Text = headerText;
            textBox.Text = text;
            this.Title = title;
            textBox.SelectAll();
            if (isMultilines)
            {
                textBox.TextWrapping = TextWrapping.Wrap;
                textBox.AcceptsReturn = true;
                textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
                textBox.VerticalAlignment = VerticalAlignment.Stretch;
                this.Height = 410;
            }

            Closed += this.InputBox_Closed;
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Read-only. It returns the box's current contents, and it is meant to be read after
        /// ShowDialog returns true.
        /// </summary>
        public string Text
        {
            get
            {
                return textBox.Text;
            }
        }

        #region Events

        void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // This handler treats Enter the same as the OK button.
            if (e.Key == Key.Enter)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        public void InputBox_Closed(object sender, System.EventArgs e)
        {
        }

        #endregion // Events

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void header_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
