using System.Windows;

namespace Host
{
    public partial class App : Application
    {
    }
}
