/*
 * Registers, through a MEF export, a plug-in that the host starts after login. Started first
 * appends this module's permission tree to the shared PermissionRoot list. It then fills the
 * static DataAccess.DataRequest with the logged-in account, password and server URL, which every
 * later query and post in this module uses. Finally it turns the user's comma-separated permission
 * codes into a parent menu with up to two page links. Started needs the Account, Password,
 * Permission and PermissionRoot application properties and the server.url resource to be present;
 * if any one is missing, an exception is thrown.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PluginAPI;
using Common.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace User
{
    [Export("IPlugin", typeof(IPlugin))]
    public class PluginImpl : IPlugin
    {
        public string Name => "价格表管理";

        public int InitIndex => 10;

        public Node PermissionNode { get; set; }

        public void Init() 
        {
        }

        public void Started()
        {
            // Runs before the data request is built, so the permission tree is registered even if
            // reading the login properties below throws.
            SetPermissions();

            //登录成功后设置用户相关信息
            Common.Price.DataAccess.DataRequest = new Common.DataRequest()
            {
                Key = System.Windows.Application.Current.Properties["Account"].ToString(),
                Secret = System.Windows.Application.Current.Properties["Password"].ToString(),
                URL = System.Windows.Application.Current.FindResource("server.url") as string
            };

            // Codes are matched exactly, with no trimming, so a space after a comma keeps a code
            // from matching. Example: "R_Price,W_Price,R_Des" yields two price entries and one
            // destination entry.
            string[] results = System.Windows.Application.Current.Properties["Permission"].ToString().Split(',');
            List<Menu> menuList = new List<Menu>();
            foreach (var result in results)
            {
                // The read and write codes add the same entry, so a user holding both gets it
                // twice until DistinctMenu runs.
                if (result == "W_Price" || result == "R_Price")
                {
                    menuList.Add(new Menu()
                    {
                        Name = Common.Price.Data.Language.Get("Lang.Permission.W_Price"), 
                        Runner = new Runner() { Link = "pack://application:,,,/Common.Price;component/Views/PriceListManagementPage.xaml" }
                    });
                }
                if (result == "W_Des" || result == "R_Des")
                {
                    menuList.Add(new Menu()
                    {
                        Name = Common.Price.Data.Language.Get("Lang.Permission.W_Des"),
                        Runner = new Runner() { Link = "pack://application:,,,/Common.Price;component/Views/DestinationManagementPage.xaml" }
                    });
                }
            }

            // The parent menu is built and added even when no code matched, in which case it has
            // no children.
            var parentMenu = new Menu() { Name = Common.Price.Data.Language.Get("Lang.PriceListManagement") };
            foreach (var item in menuList)
            {
                parentMenu.Items.Add(item);
            }

            var menus = PluginAPI.Environment.Menus;
            // Duplicates are removed before the menu reaches the host's shared menu list; for the
            // example above, the three entries become two.
            menus.Add(DistinctMenu(parentMenu));
        }

        public Menu DistinctMenu(Menu menu)
        {
            // Keeps an item only if the first item with the same Name sits at its own index, so
            // the first of each name survives and the order is kept. Example: names A, A, B have
            // first indexes 0, 0, 2 against positions 0, 1, 2, leaving A, B. Items is replaced by
            // a new list rather than edited in place.
            menu.Items = menu.Items.ToList().Where((x, i) => menu.Items.ToList().FindIndex(z => z.Name == x.Name) == i).ToList();
            return menu;
        }

        private void SetPermissions()
        {
            // Tag1 on each leaf carries the same code strings that Started matches in the
            // Permission property, so the tree and the menu checks must be changed together.
            PermissionNode = new Node()
            {
                Name = Common.Price.Data.Language.Get("Lang.PriceListManagement"),
                IsSelected = false,
                Children = new ObservableCollection<Node>() {
                    new Node(){
                        Name = Common.Price.Data.Language.Get("Lang.SelectAll"),
                        Children = new ObservableCollection<Node>(){
                            new Node(){
                                Name = Common.Price.Data.Language.Get("Lang.PriceListManagement"),
                                Children = new ObservableCollection<Node>(){
                                    new Node(){
                                        Name = Common.Price.Data.Language.Get("Lang.Query"),
                                        Tag1="R_Price"
                                    },
                                     new Node(){
                                        Name= Common.Price.Data.Language.Get("Lang.EditAndDelete"),
                                        Tag1="W_Price"
                                    }
                                }
                            },
                            new Node(){
                                Name = Common.Price.Data.Language.Get("Lang.Permission.W_Des"),
                                Children = new ObservableCollection<Node>()
                                {
                                    new Node(){
                                        Name = Common.Price.Data.Language.Get("Lang.Query"),
                                        Tag1="R_Des"
                                    },
                                    new Node(){
                                        Name = Common.Price.Data.Language.Get("Lang.EditAndDelete"),
                                        Tag1="W_Des"
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // The as cast yields null if PermissionRoot is missing or is not an IList<Node>, and
            // the Add then throws. Writing the list back stores the same reference again.
            var currentPermissionRootNode = System.Windows.Application.Current.Properties["PermissionRoot"] as IList<Node>;
            currentPermissionRootNode.Add(PermissionNode);
            System.Windows.Application.Current.Properties["PermissionRoot"] = currentPermissionRootNode;
        }
    }
}
