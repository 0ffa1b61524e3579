using System.Windows;

// Generic.xaml (Themes) holds the default styles of the program's own controls (adorners.SizeChrome).
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
