/*
 * Subclasses Storyboard to carry a caption and order, in/out and index values, and can snapshot
 * itself as XAML text. CreateCopy serializes the current storyboard into the content field, and
 * Clone parses that text into a new instance. CreateCopy must run before Clone, and changes made
 * after the last CreateCopy are not in the clone.
 */
using DynloadXaml;
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Markup;

namespace PriroNex.Class
{
    public class SVTranslationStoryboard : Storyboard
    {
        // Stored content (xaml)
        String content = String.Empty;
        public SVTranslationStoryboard()
        {
        }

        /// <summary>
        /// Store storyboard into content
        /// </summary>
        public void CreateCopy()
        {
            // The helper is given this storyboard as its content so it can write it out as XAML
            // into the builder.
            XamlUtility xml = new XamlUtility() { Content = this };
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            xml.SaveContentToStringBuilder(sb, false, "", true);
            content = sb.ToString();
            // Clearing Content afterwards means the helper no longer refers to this storyboard.
            xml.Content = null;
        }

        /// <summary>
        /// Caption for translation
        /// </summary>
        public String Caption
        {
            set; get;
        }

        /// <summary>
        /// Translation Order
        /// </summary>
        public SVTranslationStoryboardOrder Order
        {
            set; get;
        }

        /// <summary>
        /// In or Out
        /// </summary>
        public SVTranslationStoryboardInOut InOut
        {
            set; get;
        }

        /// <summary>
        /// Index 1/2/3
        /// </summary>
        public SVTranslationStoryboardIndex Index
        {
            set; get;
        }

        /// <summary>
        /// Clone storyboard
        /// </summary>
        /// <returns></returns>
        public new SVTranslationStoryboard Clone()
        {
            XamlUtility xml = new XamlUtility();
            // Parses the XAML saved by CreateCopy, not the live object.
            xml.LoadContent(content, false, "");
            SVTranslationStoryboard sb = xml.Content as SVTranslationStoryboard;
            xml.Content = null;
            return sb;
        }
    }
}
