/*
 * Lets the user view and edit which of eight digital input triggers are enabled. On load, the
 * current settings for inputs 0 to 7 are fetched asynchronously and copied into the view model,
 * with IsBusy set during the fetch. OK sends all eight values back and closes the window once
 * the stimulator took them, and Cancel just closes it. The CS8-specific parts are visible only
 * when the constructor receives true.
 */
using BusyIndicator;
using MyoPULSE32.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using Telerik.Windows.Controls;

namespace MyoPULSE32.Views {
    /// <summary>
    /// Interaction logic for ConfigureInputTriggersWindow.xaml
    /// </summary>
    public partial class ConfigureInputTriggersWindow : RadWindow {
        public ConfigureInputTriggersWindow(bool isCS8) {
            ConfigureInputTriggersViewModel dataContext = new ConfigureInputTriggersViewModel();
            dataContext.CS8 = isCS8 ? Visibility.Visible : Visibility.Collapsed;
            dataContext.CancelCommand = new DelegateCommand((o) => { Close(); }, (o) => true);
            dataContext.OkCommand = new DelegateCommand(OkBtnClicked, (o) => true);
            DataContext = dataContext;
            Loaded += ConfigureInputTriggersWindow_Loaded;
            InitializeComponent();
        }
        async Task GetData(ConfigureInputTriggersViewModel dc) {
            dc.IsBusy = true;
            var x = await MyoPULSE3.SharedConfig.GetDigitalInputTriggersAsync(0, 1, 2, 3, 4, 5, 6, 7);
            if (x.Ok) {
                // Values are copied only when the reply succeeded and holds exactly eight entries;
                // otherwise the view model keeps its current values. Positions 0 and 4 fill the
                // two master triggers.
                if (x.Enabled.Count == 8) {
                    dc.MasterTrigger1 = x.Enabled[0];
                    dc.InputTrigger2 = x.Enabled[1];
                    dc.InputTrigger3 = x.Enabled[2];
                    dc.InputTrigger4 = x.Enabled[3];
                    dc.MasterTrigger5 = x.Enabled[4];
                    dc.InputTrigger6 = x.Enabled[5];
                    dc.InputTrigger7 = x.Enabled[6];
                    dc.InputTrigger8 = x.Enabled[7];
                }
            }
            dc.IsBusy = false;
        }

        async Task<bool> SetDigitalInputTriggers(ConfigureInputTriggersViewModel dc) {
            dc.IsBusy = true;
            // Arguments go in input order one to eight, matching the positions read in GetData.
            bool ok = await MyoPULSE3.SharedConfig.SetDigitalInputTriggersAsync(dc.MasterTrigger1, dc.InputTrigger2,
                    dc.InputTrigger3, dc.InputTrigger4, dc.MasterTrigger5, dc.InputTrigger6, dc.InputTrigger7, dc.InputTrigger8);
            dc.IsBusy = false;
            return ok;
        }

        void ConfigureInputTriggersWindow_Loaded(object sender, RoutedEventArgs e) {
            GetData(DataContext as ConfigureInputTriggersViewModel);
        }
        async void OkBtnClicked(object o) {
            if (await SetDigitalInputTriggers(DataContext as ConfigureInputTriggersViewModel))
                Close();
        }
    }
}
