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

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.4.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
      if (loadXaml)
      {
        AvaloniaXamlLoader.Load(this);
      }
    }
  }
}
