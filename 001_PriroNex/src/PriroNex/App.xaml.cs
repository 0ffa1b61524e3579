using System;
using System.Windows;
using System.Windows.Media;
using PriroNex.Class;

namespace PriroNex
{
    /// <summary>
    /// The program's start: settings, shared resources, then the main window with its licence gate.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // the settings come first: the first read copies the App.config seed and runs its migration chain
            PriroNexConfig config = PriroNexConfig.Instance;
            Resources["HeaderBackground"] = new SolidColorBrush(ConfigColor(config, "HeaderBackground"));
            Resources["ActiveItemBackground"] = new SolidColorBrush(ConfigColor(config, "ActiveItemBackground"));
            Resources["DeactiveItemBackground"] = new SolidColorBrush(ConfigColor(config, "DeactiveItemBackground"));

            base.OnStartup(e);
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private static Color ConfigColor(PriroNexConfig config, string key)
        {
            uint argb = Convert.ToUInt32(config.GetRegistryValue<string>(key), 16);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
