/*
 * Empty view model on Telerik's ViewModelBase; it holds no state yet.
 */
using Telerik.Windows.Controls;

namespace MyoPULSE3.ViewModels
{
    public class StimulatorMainViewModel : ViewModelBase
    {
        public StimulatorMainViewModel()
        {
        }
    }
}
