#pragma warning disable CS1591
namespace CYRINO.App.Widgets.Overview
{
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using CYRINO.App.Helpers;
using CompiledBindingExtension = Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension;
using DataTemplate = Avalonia.Markup.Xaml.Templates.DataTemplate;
using Setter = Avalonia.Styling.Setter;
using Style = Avalonia.Styling.Style;
    /// <summary>
    /// A view of the security overview.
    /// </summary>
    public partial class OverviewView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewView"/> class.
        /// </summary>
        public OverviewView()
        {
            this.InitializeComponent();
        }
    }
}
#pragma warning restore CS1591
