/*
 * Avalonia user control whose constructor builds its layout from the paired AXAML markup.
 */
using Avalonia.Controls;

namespace CYRINO.App.Widgets.PropRules
{
    public partial class PropRulesView : UserControl
    {
        public PropRulesView()
        {
            InitializeComponent();
        }
    }
}
