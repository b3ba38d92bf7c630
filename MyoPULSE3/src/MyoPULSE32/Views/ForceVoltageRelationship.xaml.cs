/*
 * Shows the force voltage relationship of one channel: its ForeVoltageRelationship view model
 * sends a single pulse at each voltage step.
 */
using System.Windows.Controls;

namespace MyoPULSE32.Views
{
    public partial class ForceVoltageRelationship : UserControl
    {
        public ForceVoltageRelationship()
        {
            InitializeComponent();
        }
    }
}
