using System.Windows;
using System.Windows.Controls;
using XiaoYaoYouLauncher.ViewModels;

namespace XiaoYaoYouLauncher;

public partial class MainWindow : Window
{
    private readonly MainViewModel _viewModel = new();

    public MainWindow()
    {
        InitializeComponent();
        DataContext = _viewModel;
        _viewModel.PasswordFilled += FillPassword;
        // LoadIni raised PasswordFilled inside the constructor, before this subscription.
        FillPassword(_viewModel.Password);
        Loaded += OnLoaded;
        // Whoever creates the core disposes it: the view model disposes the core it created.
        Closed += (_, _) => _viewModel.Dispose();
    }

    /// <summary>
    /// A PasswordBox does not bind, so the view model's password is copied in and out by hand.
    /// </summary>
    private void FillPassword(string password)
    {
        if (PasswordInput.Password != password)
        {
            PasswordInput.Password = password;
        }
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e) => _viewModel.Password = PasswordInput.Password;

    private void OnSavedAccountChosen(object sender, SelectionChangedEventArgs e)
    {
        if (SavedAccountBox.SelectedItem is string account)
        {
            _viewModel.PickSavedAccount(account);
        }
    }

    private void OnDeleteSavedAccount(object sender, RoutedEventArgs e) => _viewModel.DeleteSavedAccount(_viewModel.AccountName);

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Loaded -= OnLoaded;
        if (_viewModel.AutoLogin && _viewModel.Password.Length > 0)
        {
            _viewModel.LoginCommand.Execute(null);
        }
    }
}
