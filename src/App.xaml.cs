using System.Windows;

namespace XiaoYaoYouLauncher;

public partial class App : Application
{
}
