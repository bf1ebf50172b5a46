namespace CYRINO.App.Widgets.Account;
using Avalonia.Controls;
public partial class AccountView : UserControl { public AccountView() { InitializeComponent(); } }
