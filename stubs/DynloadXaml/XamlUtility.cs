// Stand-in for DynloadXaml (a private library, not served by any registry, that loads and saves WPF content as XAML).
// Built over WPF's XamlReader and XamlWriter.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Linq;

namespace DynloadXaml
{
    public class XamlUtility
    {
        /// <summary>The object loaded, or to save.</summary>
        public object Content { get; set; }

        /// <summary>Loads the XAML file into Content; false if it is missing or not valid XAML.</summary>
        public bool Load(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                    return false;
                LoadContent(File.ReadAllText(fileName), false, fileName);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message);
                Content = null;
            }
            return Content != null;
        }

        /// <summary>Asks for a file (<paramref name="filter"/>) and saves Content there; returns its name, empty if cancelled.</summary>
        public string Save(string filter)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog { Filter = filter };
            if (Content == null || dialog.ShowDialog() != true)
                return string.Empty;
            SaveContentToStringBuilder(false, dialog.FileName, true);
            return dialog.FileName;
        }

        /// <summary>
        /// Loads <paramref name="xaml"/> into Content. Relative URIs resolve against <paramref name="fileName"/>;
        /// with <paramref name="async"/> content marked x:SynchronousMode="Async" is completed on the dispatcher.
        /// </summary>
        public void LoadContent(string xaml, bool async, string fileName)
        {
            if (xaml.StartsWith("<?xml"))
                xaml = xaml.Substring(xaml.IndexOf("?>") + 2);
            ParserContext context = new ParserContext();
            if (!string.IsNullOrEmpty(fileName))
                context.BaseUri = new Uri(Path.GetFullPath(fileName));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xaml));
            if (async)
            {
                Content = new XamlReader().LoadAsync(stream, context);
                return;
            }
            using (stream)
                Content = XamlReader.Load(stream, context);
        }

        public void LoadContentFromStringBuilder(StringBuilder sb, bool async, string fileName)
        {
            LoadContent(sb.ToString(), async, fileName);
        }

        /// <summary>Content as XAML (resource references and bindings kept); with <paramref name="fileName"/> it is also written there.</summary>
        public StringBuilder SaveContentToStringBuilder(bool async, string fileName, bool indent)
        {
            StringBuilder sb = new StringBuilder();
            SaveContentToStringBuilder(sb, async, fileName, indent);
            return sb;
        }

        public void SaveContentToStringBuilder(bool async, string fileName, out StringBuilder sb)
        {
            sb = SaveContentToStringBuilder(async, fileName, true);
        }

        public void SaveContentToStringBuilder(StringBuilder sb, bool async, string fileName, bool indent)
        {
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = indent, OmitXmlDeclaration = true }))
                XamlWriter.Save(Content, new XamlDesignerSerializationManager(writer) { XamlWriterMode = XamlWriterMode.Expression });
            if (string.IsNullOrEmpty(fileName))
                return;
            string text = sb.ToString();
            if (async)
                Task.Run(() => File.WriteAllText(fileName, text));
            else
                File.WriteAllText(fileName, text);
        }

        /// <summary>
        /// Wraps saved element XAML into a ControlTemplate (of its first element if the root is a canvas), so that
        /// ControlTemplate.LoadContent() makes new copies of it.
        /// </summary>
        public string ChangeToTemplate(string xaml)
        {
            XElement root = XElement.Parse(xaml);
            XElement element = root;
            if (root.Name.LocalName.EndsWith("Canvas"))
                element = root.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains('.')) ?? root;
            XNamespace presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
            XElement template = new XElement(presentation + "ControlTemplate", root.Attributes().Where(a => a.IsNamespaceDeclaration), new XElement(element));
            return template.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>A deep copy of <paramref name="source"/> made by saving it to XAML and loading it back.</summary>
        public object CloneViaXamlSerialization(object source)
        {
            return source == null ? null : XamlReader.Parse(XamlWriter.Save(source));
        }
    }
}
