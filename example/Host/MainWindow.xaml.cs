/*
 * Example host: does the host program's part for the plug-in only. It logs in as admin, loads
 * IPlugin exports from the DLLs beside it through MEF, starts them, and opens the page of the
 * chosen menu entry in a frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using PluginAPI;

namespace Host
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            var properties = Application.Current.Properties;
            properties["Account"] = "admin";
            properties["Password"] = "admin";
            properties["Permission"] = "R_Price,W_Price,R_Des,W_Des";
            properties["PermissionRoot"] = new List<Node>();
            var container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "*.dll"));
            foreach (var plugin in container.GetExportedValues<IPlugin>("IPlugin"))
            {
                plugin.Init();
                plugin.Started();
            }
            menus.ItemsSource = PluginAPI.Environment.Menus;
        }

        private void MenuSelected(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var link = (e.NewValue as Menu)?.Runner?.Link;
            if (link != null)
            {
                frame.Navigate(new Uri(link));
            }
        }
    }
}
