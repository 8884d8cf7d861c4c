/*
 * User control that shows a crawled site as a tree. Its Url and IsCrawlingUrl dependency
 * properties, and the item picked in the tree, are copied into the view model created in its
 * constructor. Logged messages are collected into a list on the dispatcher.
 */
using Renranex.Lib;
using System.Windows;
using System.Windows.Controls;

namespace Renranex.OpenDirectory
{
	/// <summary>
	/// Interaction logic for OpenDirSiteContent.xaml
	/// </summary>
	public partial class OpenDirSiteContent : UserControl
	{
        /// <summary>
        /// Defaults to the empty string; the callback copies each non-null new value to the view
        /// model.
        /// </summary>
        public static readonly DependencyProperty UrlProperty = DependencyProperty.Register("Url", typeof(string), typeof(OpenDirSiteContent), new PropertyMetadata("", new PropertyChangedCallback(OnUrlChanged)));
        public static readonly DependencyProperty IsCrawlingUrlProperty = DependencyProperty.Register("IsCrawlingUrl", typeof(bool), typeof(OpenDirSiteContent), new PropertyMetadata(false, new PropertyChangedCallback(OnIsCrawlingUrlChanged)));

        public OpenDirSiteContent()
		{
            // The view model exists before the XAML loads, so the property callbacks below can
            // always cast DataContext to it.
            this.DataContext = new OpenDirSiteContentViewModel();
			this.InitializeComponent();
            this.treeContent.SelectedItemChanged += this.TreeContent_SelectedItemChanged;
            // The log tab lists every message logged while the view exists.
            Hub.listenOnDispatcher<ILog>(log => this.logList.Items.Add(log));
		}

        private void TreeContent_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((OpenDirSiteContentViewModel)this.DataContext).SelectedTreeContent = (OpenDirLink)treeContent.SelectedItem;
        }

        public bool IsCrawlingUrl
        {
            get { return (bool)GetValue(IsCrawlingUrlProperty); }
            set { SetValue(IsCrawlingUrlProperty, value); }
        }

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var val = d as OpenDirSiteContent;
            // A null Url leaves the view model's Url unchanged.
            if (e.NewValue != null)
            {
                ((OpenDirSiteContentViewModel)val.DataContext).Url = e.NewValue.ToString();
            }
        }

        private static void OnIsCrawlingUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var val = d as OpenDirSiteContent;
            ((OpenDirSiteContentViewModel)val.DataContext).IsCrawlingUrl = (bool)e.NewValue;
        }
    }
}
