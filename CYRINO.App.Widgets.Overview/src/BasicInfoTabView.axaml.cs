using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace CYRINO.App.Widgets.Overview
{
  public partial class BasicInfoTabView : UserControl
  {
    public BasicInfoTabView()
    {
      InitializeComponent();
    }

  }
}
