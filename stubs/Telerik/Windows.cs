/*
 * Stand-in for Telerik UI for WPF's windows, buttons and tab control, and the XAML namespace the
 * program's XAML maps them through. RadWindow is a Window whose Header is its title, whose
 * SizeToContent is a switch, and whose Closed event carries the dialog result; Confirm asks a
 * yes/no question and hands the answer to the caller's Closed handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public class WindowClosedEventArgs : EventArgs
    {
        public bool? DialogResult { get; set; }
    }

    public class DialogParameters
    {
        public Window Owner { get; set; }
        public object Content { get; set; }
        public EventHandler<WindowClosedEventArgs> Closed { get; set; }
    }

    public class RadWindow : Window
    {
        public object Header
        {
            get { return Title; }
            set { Title = value?.ToString(); }
        }

        /// <summary>Registered on RadWindow so that XAML's SizeToContent="True" finds this bool, not Window's enum.</summary>
        public static new readonly DependencyProperty SizeToContentProperty =
            DependencyProperty.Register(nameof(SizeToContent), typeof(bool), typeof(RadWindow),
                new PropertyMetadata(false, (d, e) => ((Window)d).SizeToContent = (bool)e.NewValue
                    ? System.Windows.SizeToContent.WidthAndHeight : System.Windows.SizeToContent.Manual));

        /// <summary>True sizes the window to its content in both directions.</summary>
        public new bool SizeToContent
        {
            get { return (bool)GetValue(SizeToContentProperty); }
            set { SetValue(SizeToContentProperty, value); }
        }

        public new event EventHandler<WindowClosedEventArgs> Closed;

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Closed?.Invoke(this, new WindowClosedEventArgs { DialogResult = DialogResult });
        }

        /// <summary>Shows Content as a Yes/No question; Closed gets DialogResult true for Yes, false for No.</summary>
        public static void Confirm(DialogParameters parameters)
        {
            string text = parameters.Content?.ToString() ?? "";
            MessageBoxResult answer = parameters.Owner != null
                ? MessageBox.Show(parameters.Owner, text, "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question)
                : MessageBox.Show(text, "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question);
            parameters.Closed?.Invoke(null, new WindowClosedEventArgs { DialogResult = answer == MessageBoxResult.Yes });
        }
    }

    public class RadButton : Button
    {
    }

    public class RadTabControl : TabControl
    {
    }
}
