using System;
using System.Windows;
using MultiLang;

namespace PriroNex
{
    /// <summary>
    /// The operator's window: the licence gate, and behind it the work pages.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bool correct = false;
            try
            {
                correct = checkPassword.IsPasswordCorrect();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            if (correct)
                OpenPages();
        }

        private void CheckPassword_PasswordCorrect(object sender, EventArgs e)
        {
            OpenPages();
        }

        private void CheckPassword_TimeoutUSBKey(object sender, EventArgs e)
        {
            // raised off the UI thread: the next failed check closes the program
            Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(this, ml.ml_string(166, "USB key not found"))));
        }

        /// <summary>
        /// Only the licence gate calls this: it hides the gate and shows the work pages.
        /// </summary>
        private void OpenPages()
        {
            checkPassword.Visibility = Visibility.Collapsed;
            pages.Visibility = Visibility.Visible;
        }
    }
}
