/*
 * Stand-in for the plug-in API of the host program that loads Common.Price through MEF. The host
 * is not part of this project; this holds only the members that User/PluginImpl.cs uses.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PluginAPI
{
    public interface IPlugin
    {
        string Name { get; }
        int InitIndex { get; }
        Node PermissionNode { get; set; }
        void Init();
        void Started();
        Menu DistinctMenu(Menu menu);
    }

    public class Node
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public string Tag1 { get; set; }
        public ObservableCollection<Node> Children { get; set; } = new ObservableCollection<Node>();
    }

    public class Runner
    {
        public string Link { get; set; }
    }

    public class Menu
    {
        public string Name { get; set; }
        public Runner Runner { get; set; }
        public IList<Menu> Items { get; set; } = new List<Menu>();
    }

    public static class Environment
    {
        public static IList<Menu> Menus { get; } = new ObservableCollection<Menu>();
    }
}
