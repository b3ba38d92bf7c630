/*
 * Stand-in for Telerik UI for WPF's diagram: the graph source interfaces, the zoom limits and
 * ForEach helper of the diagram core, and a diagram that shows one shape per item of its graph
 * source's Items at the item's Position (ShapeStyle styles each shape; the item is its content).
 * Clicking a shape selects its item, raising SelectionChanged and then the additional-content
 * events; clicking the free area clears the selection. Links are not drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Diagrams.Core
{
    public interface ILink
    {
        object Source { get; set; }
        object Target { get; set; }
    }

    public interface ILink<T> : ILink
    {
        new T Source { get; set; }
        new T Target { get; set; }
    }

    public interface IGraphSource
    {
        IEnumerable Items { get; }
        IEnumerable<ILink> Links { get; }
    }

    public static class DiagramConstants
    {
        public static double MinimumZoom { get; set; } = 0.5;
        public static double MaximumZoom { get; set; } = 5.0;
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
                action(item);
        }
    }
}

namespace Telerik.Windows.Controls.Diagrams
{
    public class AdditionalContentActivatedEventArgs : RoutedEventArgs
    {
    }
}

namespace Telerik.Windows.Controls
{
    public class RadDiagramShape : ContentControl
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register(nameof(Position), typeof(Point), typeof(RadDiagramShape),
                new PropertyMetadata(new Point(), OnPositionChanged));

        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var position = (Point)e.NewValue;
            Canvas.SetLeft((UIElement)d, position.X);
            Canvas.SetTop((UIElement)d, position.Y);
        }
    }

    /// <summary>The items of GraphSource are laid on a canvas, each in a RadDiagramShape.</summary>
    public class RadDiagram : ItemsControl
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectionChanged), RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RadDiagram));

        IGraphSource _graphSource;
        object _selected;

        public RadDiagram()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));
            ClipToBounds = true;
        }

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public event EventHandler<AdditionalContentActivatedEventArgs> PreviewAdditionalContentActivated;
        public event EventHandler<AdditionalContentActivatedEventArgs> AdditionalContentActivated;

        /// <summary>Its Items are shown, and followed as they change when they tell of changes.</summary>
        public IGraphSource GraphSource
        {
            get { return _graphSource; }
            set
            {
                _graphSource = value;
                ItemsSource = value?.Items;
            }
        }

        public Style ShapeStyle
        {
            get { return ItemContainerStyle; }
            set { ItemContainerStyle = value; }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadDiagramShape();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadDiagramShape;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            var shape = ContainerFromElement((DependencyObject)e.OriginalSource);
            object item = shape != null ? ItemContainerGenerator.ItemFromContainer(shape) : null;
            if (item == DependencyProperty.UnsetValue || Equals(item, _selected))
                return;
            IList removed = _selected != null ? new[] { _selected } : Array.Empty<object>();
            IList added = item != null ? new[] { item } : Array.Empty<object>();
            _selected = item;
            RaiseEvent(new SelectionChangedEventArgs(SelectionChangedEvent, removed, added));
            if (item == null)
                return;
            var args = new AdditionalContentActivatedEventArgs();
            PreviewAdditionalContentActivated?.Invoke(this, args);
            if (!args.Handled)
                AdditionalContentActivated?.Invoke(this, args);
        }
    }
}
