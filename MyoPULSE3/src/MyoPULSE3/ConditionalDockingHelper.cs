/*
 * Provides an attached pane-type property that docking panes can carry, defaulting to Normal, and
 * a row style selector that shows unread emails in bold.
 */
using MyoPULSE3.StimulatorViewModels;
using System.Security.Cryptography;
using System.Timers;
using Telerik.Windows.Controls.Docking;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Resources;

namespace MyoPULSE3
{
    public static class ConditionalDockingHelper
    {
        public static PaneType GetPaneType(DependencyObject obj)
        {
            // Casts the stored value back to PaneType; an object that never had the value set gets
            // the Normal default from the metadata.
            return (PaneType)obj.GetValue(PaneTypeProperty);
        }

        public static void SetPaneType(DependencyObject obj, PaneType value)
        {
            obj.SetValue(PaneTypeProperty, value);
        }

        public static readonly DependencyProperty PaneTypeProperty =
            DependencyProperty.RegisterAttached("PaneType", typeof(PaneType), typeof(ConditionalDockingHelper), new PropertyMetadata(PaneType.Normal));
    }

    public class EmailRowStyleSelector : StyleSelector
    {
        public Style BoldStyle { get; set; }
        public Style NormalStyle { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Unread emails get BoldStyle, and every other item, including non-Email rows and
            // null, gets NormalStyle; either result is null if that style was never assigned.
            if (item is Email email && email.Status == EmailStatus.Unread)
            {
                return BoldStyle;
            }
            return NormalStyle;
        }
    }
}
