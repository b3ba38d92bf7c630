/*
 * Exposes the view models the main screen binds to: one stimulator model owned by this instance,
 * and the rest read from the shared configuration singleton on each access.
 */
using MyoPULSE3.StimulatorViewModels;
using MyoPULSE3.ViewModels;
using Telerik.Windows.Controls;
using Telerik.Windows.Documents.Fixed.FormatProviders.Pdf;
using Telerik.Windows.Documents.Fixed.Model;

namespace MyoPULSE3
{
    public class MainViewModel : Telerik.Windows.Controls.ViewModelBase
	{
		public MainViewModel()
		{
		}
		/// <summary>
		/// Created along with the view model itself, so GetCS8Model returns the same instance for
		/// the view model's whole lifetime.
		/// </summary>
		MyoPULSE3.ViewModels.StimulatorMainViewModel _stimulatorMainViewModel = new MyoPULSE3.ViewModels.StimulatorMainViewModel();
		bool _hasDocumentHost = false;
		public bool HasDocumentHost
		{
			get
			{
				return this._hasDocumentHost;
			}
			set
			{
				// Raises the change notice only on a real change, so assigning the same value
				// again does not refresh bindings.
				if (_hasDocumentHost != value)
				{
					_hasDocumentHost = value;
					OnPropertyChanged("HasDocumentHost");
				}
			}
		}
		public Telerik.Windows.Controls.ViewModelBase GetCS8Model { get { return _stimulatorMainViewModel; } }
		public Telerik.Windows.Controls.ViewModelBase DevicesModel { get { return SharedConfig.Instance().DevicesInfoModel; } }
		public Telerik.Windows.Controls.ViewModelBase DeviceChannelsModel { get { return SharedConfig.Instance().DeviceChannelsViewModel; } }
		public Telerik.Windows.Controls.ViewModelBase DeviceChannelsInfoViewModel { get { return SharedConfig.Instance().DeviceChannelsInfoViewModel; } }
		public Telerik.Windows.Controls.ViewModelBase GraphModel { get { return SharedConfig.Instance().GraphModel; } }
		public Telerik.Windows.Controls.ViewModelBase StimulatorUpdates { get { return SharedConfig.Instance().StimulatorUpdates; } }

	}
}
