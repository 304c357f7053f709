// Stand-in of the phone's Pivot and the Windows Phone toolkit's controls: ListPicker, DatePicker, TimePicker,
// PerformanceProgressBar, ContextMenu and MenuItem. It renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    public class Pivot : Selector
    {
        public object Title { get; set; }
        // The first item is selected when the pivot is loaded, as on the phone: its SelectionChanged handler then
        // finds the page's named fields set.
        public Pivot() { Loaded += (s, e) => { if (SelectedIndex < 0 && Items.Count > 0) SelectedIndex = 0; }; }
        internal override IEnumerable<object> LogicalChildren()
        {
            var all = Items.Cast<object>().ToList();
            var sel = SelectedItem;
            return sel == null ? all : all.Where(i => i == sel);
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ListPicker : Selector
    {
        public DataTemplate FullModeItemTemplate { get; set; }
        public string Header { get; set; }
        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedIndex < 0 && View.Count > 0) SelectedIndex = 0;
        }
    }

    public class ListPickerItem : ContentControl { }

    public class DateTimeValueChangedEventArgs : EventArgs
    {
        public DateTime? OldDateTime { get; }
        public DateTime? NewDateTime { get; }
        public DateTimeValueChangedEventArgs(DateTime? oldDateTime, DateTime? newDateTime) { OldDateTime = oldDateTime; NewDateTime = newDateTime; }
    }

    public class DateTimePickerBase : Control
    {
        DateTime? value = DateTime.Now;
        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;
        public string ValueString { get { return value == null ? "" : string.Format(ValueStringFormat ?? "{0}", value); } }
        public string ValueStringFormat { get; set; }
        public string Header { get; set; }
        public DateTime? Value
        {
            get { return value; }
            set
            {
                if (this.value == value) return;
                var old = this.value;
                this.value = value;
                if (ValueChanged != null) ValueChanged(this, new DateTimeValueChangedEventArgs(old, value));
            }
        }
    }

    public class DatePicker : DateTimePickerBase
    {
        /// <summary>
        /// A fixed ISO date format replaces the toolkit's default, which follows the current
        /// culture's short date; TimePicker below likewise fixes a 24-hour form.
        /// </summary>
        public DatePicker() { ValueStringFormat = "{0:yyyy-MM-dd}"; }
        internal override string Show() { return ValueString; }
    }

    public class TimePicker : DateTimePickerBase
    {
        public TimePicker() { ValueStringFormat = "{0:HH:mm}"; }
        internal override string Show() { return ValueString; }
    }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    [ContentProperty("Items")]
    public class ContextMenu : ItemsControl { }

    public class MenuItem : ButtonBase
    {
        /// <summary>Kept as the Content, so a tap finds the item by its header text.</summary>
        public object Header { get { return Content; } set { Content = value; } }
    }

    public static class ContextMenuService
    {
        /// <summary>
        /// No hold gesture ever opens the menu, unlike the toolkit; it is only hung on the element
        /// and adopted, so its bindings see the element's DataContext and a tap can reach its
        /// items.
        /// </summary>
        public static void SetContextMenu(DependencyObject element, ContextMenu menu)
        {
            if (element is FrameworkElement fe) { fe.extra.Add(menu); fe.Adopt(menu); }
        }
    }
}
