using System.Windows;
namespace TeamingGenie
{
    public partial class App : Application
    {
    }
}
