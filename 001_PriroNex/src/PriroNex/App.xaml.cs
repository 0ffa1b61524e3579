using System;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Media;
using PriroNex.Class;

namespace PriroNex
{
    /// <summary>
    /// The program's start: settings, shared resources, then the main window with its licence gate.
    /// Started as `PriroNex 1 <template>` (Designer's "open template"), it loads that page in a new instance.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The page given on the command line, loaded into the first Preview window.</summary>
        public static string TemplateFile;

        public App()
        {
            // the sockets decode with the Windows ANSI code page; their App.xaml resources are made after this
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // the settings come first: the first read copies the App.config seed and runs its migration chain
            PriroNexConfig config = PriroNexConfig.Instance;
            Resources["HeaderBackground"] = new SolidColorBrush(ConfigColor(config, "HeaderBackground"));
            Resources["ActiveItemBackground"] = new SolidColorBrush(ConfigColor(config, "ActiveItemBackground"));
            Resources["DeactiveItemBackground"] = new SolidColorBrush(ConfigColor(config, "DeactiveItemBackground"));
            // the flag folder of the Config page (empty: the Flags folder beside the program, as its "X" button sets it)
            FlagFolder = config.GetRegistryValue<string>("FlagFolder");
            if (string.IsNullOrEmpty(FlagFolder))
                FlagFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Flags\");

            int instances = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
            PriroNexInstance = instances > 1 ? " (" + instances + ")" : string.Empty;
            if (e.Args.Length >= 2 && e.Args[0] == "1")
            {
                IsForCreateTemplate = true;
                TemplateFile = e.Args[1];
            }

            DatabaseView = new DatabaseView();
            InitCoreState();
            InitDataState();

            base.OnStartup(e);
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        private static Color ConfigColor(PriroNexConfig config, string key)
        {
            return Convert.ToUInt32(config.GetRegistryValue<string>(key), 16).UIntToColor();
        }
    }
}
