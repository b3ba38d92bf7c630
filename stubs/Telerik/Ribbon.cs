/*
 * Stand-in for Telerik UI for WPF's ribbon: a window, a tab strip of ribbon tabs, groups of buttons.
 * A tab shows its own groups in the Detailed layout and its SimplifiedItems in the Simplified one;
 * the ribbon view hands its LayoutMode to every tab and raises LayoutModeChanged when it changes.
 * With ShowLayoutModeButton each tab ends in a toggle button that flips the LayoutMode.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace Telerik.Windows.Controls
{
    public class RadSelectionChangedEventArgs : RadRoutedEventArgs
    {
    }
}

namespace Telerik.Windows.Controls
{
    public enum RibbonLayout
    {
        Detailed,
        Simplified,
    }

    public class RadRibbonWindow : Window
    {
        public static bool IsWindowsThemeEnabled { get; set; }
    }

    public class RadRibbonView : TabControl
    {
        public static readonly DependencyProperty LayoutModeProperty =
            DependencyProperty.Register(nameof(LayoutMode), typeof(RibbonLayout), typeof(RadRibbonView),
                new PropertyMetadata(RibbonLayout.Detailed, (d, e) => ((RadRibbonView)d).OnLayoutModeChanged()));

        public static readonly DependencyProperty ShowLayoutModeButtonProperty =
            DependencyProperty.Register(nameof(ShowLayoutModeButton), typeof(bool), typeof(RadRibbonView),
                new PropertyMetadata(false, (d, e) => ((RadRibbonView)d).ShowTabs()));

        public RibbonLayout LayoutMode
        {
            get { return (RibbonLayout)GetValue(LayoutModeProperty); }
            set { SetValue(LayoutModeProperty, value); }
        }

        public bool ShowLayoutModeButton
        {
            get { return (bool)GetValue(ShowLayoutModeButtonProperty); }
            set { SetValue(ShowLayoutModeButtonProperty, value); }
        }

        public event EventHandler<RadRoutedEventArgs> LayoutModeChanged;

        void OnLayoutModeChanged()
        {
            ShowTabs();
            LayoutModeChanged?.Invoke(this, new RadRoutedEventArgs());
        }

        void ShowTabs()
        {
            foreach (object item in Items)
                (item as RadRibbonTab)?.Show(this);
        }

        /// <summary>A toggle, checked while Simplified, that flips LayoutMode between Detailed and Simplified.</summary>
        internal UIElement CreateLayoutModeButton()
        {
            var button = new ToggleButton { Content = "Simplified", IsChecked = LayoutMode == RibbonLayout.Simplified, VerticalAlignment = VerticalAlignment.Top };
            button.Click += (s, e) => LayoutMode = LayoutMode == RibbonLayout.Detailed ? RibbonLayout.Simplified : RibbonLayout.Detailed;
            return button;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            foreach (object item in e.NewItems ?? Array.Empty<object>())
                (item as RadRibbonTab)?.Show(this);
        }
    }

    /// <summary>Groups written inside the tab go to Items; the panel shows Items or SimplifiedItems.</summary>
    [ContentProperty(nameof(Items))]
    public class RadRibbonTab : TabItem
    {
        readonly StackPanel _panel = new StackPanel { Orientation = Orientation.Horizontal };
        RadRibbonView _ribbon;

        public RadRibbonTab()
        {
            Content = _panel;
            Items.CollectionChanged += (s, e) => Show(_ribbon);
            SimplifiedItems.CollectionChanged += (s, e) => Show(_ribbon);
        }

        public ObservableCollection<UIElement> Items { get; } = new ObservableCollection<UIElement>();

        public ObservableCollection<UIElement> SimplifiedItems { get; } = new ObservableCollection<UIElement>();

        internal void Show(RadRibbonView ribbon)
        {
            _ribbon = ribbon;
            _panel.Children.Clear();
            foreach (UIElement element in ribbon?.LayoutMode == RibbonLayout.Simplified ? SimplifiedItems : Items)
                _panel.Children.Add(element);
            if (ribbon?.ShowLayoutModeButton == true)
                _panel.Children.Add(ribbon.CreateLayoutModeButton());
        }
    }

    public class RadRibbonGroup : StackPanel
    {
        public RadRibbonGroup()
        {
            Orientation = Orientation.Horizontal;
            Margin = new Thickness(0, 0, 12, 0);
        }
    }

    public class RadRibbonButton : Button
    {
        public string Text
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }
}
