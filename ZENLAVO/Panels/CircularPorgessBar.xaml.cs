/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZENLAVO.Panels {
    public partial class CircularPorgessBar :UserControl {
        public CircularPorgessBar() {
            InitializeComponent();
        }
    }
}
