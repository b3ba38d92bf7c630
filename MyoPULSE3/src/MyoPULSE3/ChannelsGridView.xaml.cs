/*
 * A grid of the stimulator's channels, one row a channel, bound to the
 * StimulatorChannelInfoViewModel of the pane that holds it.
 */
using System.Windows.Controls;

namespace OBRAZO.ChannelsGridView
{
    public partial class ChannelsGridView : UserControl
    {
        public ChannelsGridView()
        {
            InitializeComponent();
        }
    }
}
