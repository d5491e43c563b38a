/*
 * Fills a small dialog with localized text for one data category that the caller passes in, and
 * closes on either button. At load, three format templates come from LanguageResManager, and each
 * gets that category's localized name inserted. The category is stored by the constructor and only
 * read once the window has loaded. A link button picks a URL resource by the culture domain name
 * and opens it as a web page.
 */
using AndroidTransfer.Utilities;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AndroidTransfer.View.WindowView
{
    /// <summary>
    /// CloseCloudWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloseCloudWindow : CloudModernUI.Windows.Controls.ModernWindow
    {
        /// <summary>
        /// Category chosen by the caller; read only in Window_Loaded to choose which localized name
        /// goes into the templates.
        /// </summary>
        private MenuItemCategory _itemCategory;

        public CloseCloudWindow(MenuItemCategory itemCategory)
        {
            InitializeComponent();
            _itemCategory = itemCategory;
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void YesBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The three templates are fetched once and shared by every case; the cases differ only
            // in the resource key for the item name.
            string closeitem = LanguageResManager.GetResourceValue("CloseiCloud_id_4");
            string disappearItem = LanguageResManager.GetResourceValue("CloseiCloud_id_5");
            string turnofftitle = LanguageResManager.GetResourceValue("CloseiCloud_id_1");
            switch (_itemCategory)
            {
                case MenuItemCategory.Bookmarks:
                    {
                        string item = LanguageResManager.GetResourceValue("MenuItem_id_21");
                        TxtItemName.Text = string.Format(closeitem, item);
                        TxtCloseItem.Text = string.Format(disappearItem, item);
                        // The same name is passed for both format arguments, so the title template
                        // may use {0}, {1} or both and still show the item.
                        txtTitle.Text = string.Format(turnofftitle, item, item);
                    }
                    break;
                case MenuItemCategory.Notes:
                    {
                        string item = LanguageResManager.GetResourceValue("MenuItem_id_17");
                        TxtItemName.Text = string.Format(closeitem, item);
                        TxtCloseItem.Text = string.Format(disappearItem, item);
                        txtTitle.Text = string.Format(turnofftitle, item, item);
                    }
                    break;
                case MenuItemCategory.Contacts:
                    {
                        string item = LanguageResManager.GetResourceValue("MenuItem_id_20");
                        TxtItemName.Text = string.Format(closeitem, item);
                        TxtCloseItem.Text = string.Format(disappearItem, item);
                        txtTitle.Text = string.Format(turnofftitle, item, item);
                    }
                    break;
                case MenuItemCategory.Calendar:
                    {
                        string item = LanguageResManager.GetResourceValue("MenuItem_id_22");
                        TxtItemName.Text = string.Format(closeitem, item);
                        TxtCloseItem.Text = string.Format(disappearItem, item);
                        txtTitle.Text = string.Format(turnofftitle, item, item);
                    }
                    break;
                // CallHistory and Message leave the text blocks as the XAML defines them; any
                // other category value also passes through the switch unchanged.
                case MenuItemCategory.CallHistory:
                case MenuItemCategory.Message:
                    break;

            }
        }
        private void FontButtonControl_Click(object sender, RoutedEventArgs e)
        {
            // The checks below are substring tests run in order, so the first match wins: a domain
            // name containing both "de" and "es" gets the German URL, and one matching none keeps
            // the default URL.
            string countryShName = LanguageResManager.GetCultureDomainName();

            string url = LanguageResManager.GetResourceValue("turnoff_iCloud_Url");
            if (countryShName.Contains("de"))
            {
                url = LanguageResManager.GetResourceValue("turnoff_iCloud_Url_De");
            }
            else if (countryShName.Contains("fr"))
            {
                url = LanguageResManager.GetResourceValue("turnoff_iCloud_Url_Fr");
            }
            else if (countryShName.Contains("jp"))
            {
                url = LanguageResManager.GetResourceValue("turnoff_iCloud_Url_Jp");
            }
            else if (countryShName.Contains("es"))
            {
                url = LanguageResManager.GetResourceValue("turnoff_iCloud_Url_Es");
            }
            // An empty or missing resource means no page is opened.
            if (!string.IsNullOrEmpty(url))
            {
                ToolsHelperView.OpenWebPage(url);
            }
        }
    }
}
