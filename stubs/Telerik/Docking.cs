/*
 * Stand-in for Telerik UI for WPF's docking: a docking host, a split container laying its pane
 * groups side by side, pane groups as tab controls of panes. A pane's header carries a close
 * button while CanUserClose; using it raises the host's PreviewClose and then removes the pane.
 * A pane is active while it is the selected tab of its group. Pinning, floating and docking
 * elsewhere are not offered, so their switches are only kept.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls.Docking
{
    /// <summary>
    /// Only Center exists in this stub, while Telerik's enum also has Left, Top, Right and Bottom.
    /// </summary>
    public enum DockPosition
    {
        Center,
    }

    public class StateChangeEventArgs : EventArgs
    {
        public StateChangeEventArgs(IEnumerable<RadPane> panes)
        {
            Panes = panes;
        }

        public IEnumerable<RadPane> Panes { get; }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadDocking : ContentControl
    {
        /// <summary>
        /// PreviewClose carries no way to cancel here and the pane is removed after it in any case,
        /// whereas in Telerik, handling PreviewClose stops the close.
        /// </summary>
        public event EventHandler<StateChangeEventArgs> PreviewClose;

        internal void RaisePreviewClose(RadPane pane)
        {
            PreviewClose?.Invoke(this, new StateChangeEventArgs(new[] { pane }));
        }
    }

    public class RadSplitContainer : ItemsControl
    {
        public RadSplitContainer()
        {
            var grid = new FrameworkElementFactory(typeof(UniformGrid));
            grid.SetValue(UniformGrid.RowsProperty, 1);
            ItemsPanel = new ItemsPanelTemplate(grid);
        }
    }

    /// <summary>Collapsed while it holds no pane, so the other groups share the room.</summary>
    public class RadPaneGroup : TabControl
    {
        public RadPaneGroup()
        {
            Visibility = Visibility.Collapsed;
        }

        public RadPane SelectedPane => SelectedItem as RadPane;

        /// <summary>
        /// The position is ignored and the pane always becomes a tab of this group, whereas in
        /// Telerik a position other than Center docks the pane beside the group.
        /// </summary>
        public void AddItem(RadPane pane, DockPosition position)
        {
            Items.Add(pane);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            Visibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class RadPane : TabItem
    {
        public static readonly DependencyProperty CanUserCloseProperty =
            DependencyProperty.Register(nameof(CanUserClose), typeof(bool), typeof(RadPane), new PropertyMetadata(true));

        static readonly DataTemplate HeaderWithClose = CreateHeaderTemplate();

        public RadPane()
        {
            HeaderTemplate = HeaderWithClose;
        }

        public event EventHandler Activated;
        public event EventHandler Deactivated;

        public bool CanUserClose
        {
            get { return (bool)GetValue(CanUserCloseProperty); }
            set { SetValue(CanUserCloseProperty, value); }
        }

        public bool CanUserPin { get; set; }
        public bool CanFloat { get; set; }
        public bool CanDockInDocumentHost { get; set; }
        public Visibility PaneHeaderVisibility { get; set; }

        /// <summary>
        /// Each group's selected pane counts as active here, so several panes can be active at
        /// once, whereas in Telerik only one pane of the docking is active.
        /// </summary>
        public bool IsActive
        {
            get { return IsSelected; }
            set { IsSelected = value; }
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            Activated?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            Deactivated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The header text and, bound to the pane's CanUserClose, a small close button.</summary>
        static DataTemplate CreateHeaderTemplate()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var text = new FrameworkElementFactory(typeof(ContentPresenter));
            text.SetBinding(ContentPresenter.ContentProperty, new Binding());
            panel.AppendChild(text);
            var close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "\u00D7");
            close.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            close.SetValue(Control.PaddingProperty, new Thickness(3, 0, 3, 0));
            close.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(CanUserClose))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(RadPane), 1),
                Converter = new BooleanToVisibilityConverter(),
            });
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnCloseClick));
            panel.AppendChild(close);
            return new DataTemplate { VisualTree = panel };
        }

        static void OnCloseClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            DependencyObject node = (DependencyObject)sender;
            while (node != null && !(node is RadPane))
                node = VisualTreeHelper.GetParent(node);
            if (!(node is RadPane pane))
                return;
            var group = ItemsControl.ItemsControlFromItemContainer(pane);
            node = group;
            while (node != null && !(node is RadDocking))
                node = VisualTreeHelper.GetParent(node);
            (node as RadDocking)?.RaisePreviewClose(pane);
            // The closed pane is taken out of its group, whereas Telerik by default keeps a closed
            // pane and hides it through IsHidden.
            group?.Items.Remove(pane);
        }
    }
}
