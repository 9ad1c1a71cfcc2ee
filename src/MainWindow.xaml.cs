using System.Windows;

namespace XiaoYaoYouLauncher;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
