using System.Windows;

namespace BelviRex
{
    // The start: App.xaml opens MainWindow.
    public partial class App : Application
    {
    }
}
