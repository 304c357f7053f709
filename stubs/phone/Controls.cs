// Stand-in of Silverlight's System.Windows.Controls: panels, text, buttons, check boxes, lists and
// their events. Setting Text, IsChecked, SelectedIndex or Value from code raises the change event at once,
// as on the phone; an equal value raises nothing. It renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    public class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string name) { Name = name; }
    }

    public class TextChangedEventArgs : RoutedEventArgs { }
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
    }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>Children of a panel or items of a list: adding one gives it its parent and its bindings.</summary>
    public class ElementList<T> : Collection<T>
    {
        internal readonly FrameworkElement owner;
        internal Action changed;
        public ElementList(FrameworkElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); owner.Adopt(item); if (changed != null) changed(); }
        protected override void SetItem(int index, T item) { base.SetItem(index, item); owner.Adopt(item); if (changed != null) changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); if (changed != null) changed(); }
        protected override void ClearItems() { base.ClearItems(); if (changed != null) changed(); }
    }

    public class UIElementCollection : ElementList<UIElement> { public UIElementCollection(FrameworkElement o) : base(o) { } }
    public class ItemCollection : ElementList<object>
    {
        public ItemCollection(FrameworkElement o) : base(o) { }
        /// <summary>With ItemsSource set, Items reads the source's items, as in Silverlight.</summary>
        public new object this[int index] { get { var c = owner as ItemsControl; return c != null && c.ItemsSource != null ? c.View[index] : base[index]; } }
    }

    public class RowDefinition { public object Height { get; set; } }
    public class ColumnDefinition { public object Width { get; set; } }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
        public Panel() { Children = new UIElementCollection(this); }
        internal override IEnumerable<object> LogicalChildren() { return Children; }
    }

    public class Grid : Panel
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
    }

    public class StackPanel : Panel { public Orientation Orientation { get; set; } }
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush Background { get; set; }
        /// <summary>
        /// Focus does nothing here and always reports true, whereas Silverlight's Control.Focus
        /// returns false when the control cannot take focus, for example when it is disabled or not
        /// visible.
        /// </summary>
        public bool Focus() { return true; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        object content;
        public object Content { get { return content; } set { content = value; Adopt(value); } }
        internal override IEnumerable<object> LogicalChildren() { if (content != null) yield return content; }
        internal override string Show() { return content as string; }
    }

    public class ScrollViewer : ContentControl { }

    public class UserControl : ContentControl { }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        /// <summary>A tap: Click for a button, after any Tap handler.</summary>
        internal void RaiseClick() { if (Click != null) Click(this, new RoutedEventArgs { OriginalSource = this }); }
    }

    public class Button : ButtonBase { }

    public class HyperlinkButton : ButtonBase
    {
    }

    public class ToggleButton : ButtonBase
    {
        bool? isChecked = false;
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                // A null IsChecked raises Unchecked in this stub, whereas Silverlight's
                // ToggleButton raises Indeterminate for null.
                var h = value == true ? Checked : Unchecked;
                if (h != null) h(this, new RoutedEventArgs { OriginalSource = this });
            }
        }
        internal override string Show() { return (isChecked == true ? "[x] " : "[ ] ") + Content; }
    }

    public class CheckBox : ToggleButton { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public TextWrapping TextWrapping { get; set; }
        internal override string Show() { return Text; }
    }

    public class TextBox : Control
    {
        string text = "";
        public event TextChangedEventHandler TextChanged;
        public string Text
        {
            get { return text; }
            set
            {
                value = value ?? "";
                if (text == value) return;
                text = value;
                if (TextChanged != null) TextChanged(this, new TextChangedEventArgs());
            }
        }
        internal override string Show() { return text; }
    }

    public class PasswordBox : Control
    {
        string password = "";
        /// <summary>
        /// Setting Password raises no event here because this stub has no PasswordChanged, which
        /// Silverlight's PasswordBox raises when the password changes.
        /// </summary>
        public string Password { get { return password; } set { password = value ?? ""; } }
        internal override string Show() { return new string('*', password.Length); }
    }

    public class DataTemplate
    {
        internal System.Xml.Linq.XElement element;
        internal object root;
        /// <summary>Builds one tree of the template; its events go to the page that holds the template.</summary>
        public DependencyObject LoadContent() { return (DependencyObject)PhoneStub.Xaml.Build(element, root, null); }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        IEnumerable itemsSource;
        public ItemCollection Items { get; }
        public DataTemplate ItemTemplate { get; set; }
        /// <summary>The row built for each item: the template's tree with the item as its DataContext.</summary>
        internal readonly List<FrameworkElement> rows = new List<FrameworkElement>();

        public ItemsControl() { Items = new ItemCollection(this); Items.changed = OnItemsChanged; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += SourceChanged;
                OnItemsChanged();
            }
        }

        void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) { OnItemsChanged(); }

        /// <summary>The items shown: ItemsSource when set, else Items.</summary>
        public IList<object> View { get { return itemsSource != null ? itemsSource.Cast<object>().ToList() : Items.ToList(); } }

        internal virtual void OnItemsChanged()
        {
            rows.Clear();
            foreach (var item in View)
            {
                FrameworkElement row = item as FrameworkElement;
                if (row == null && ItemTemplate != null)
                {
                    row = (FrameworkElement)ItemTemplate.LoadContent();
                    row.Parent = this;
                    row.DataContext = item;
                }
                if (row != null) rows.Add(row);
            }
        }

        internal override IEnumerable<object> LogicalChildren() { return rows.Concat(Items.OfType<FrameworkElement>()).Distinct(); }

        /// <summary>What a row shows: the texts of its tree, or the item itself.</summary>
        internal string ShowItem(int i)
        {
            var item = View[i];
            if (i < rows.Count && rows[i] != item) return PhoneStub.Screen.Texts(rows[i]);
            if (item is FrameworkElement fe) return PhoneStub.Screen.Texts(fe);
            return Convert.ToString(item);
        }
    }

    public class Selector : ItemsControl
    {
        int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= View.Count) throw new ArgumentOutOfRangeException("SelectedIndex");
                if (selectedIndex == value) return;
                var removed = selectedIndex >= 0 && selectedIndex < View.Count ? new List<object> { View[selectedIndex] } : new List<object>();
                selectedIndex = value;
                var added = value >= 0 ? new List<object> { View[value] } : new List<object>();
                if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs(removed, added));
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < View.Count ? View[selectedIndex] : null; }
            set { SelectedIndex = value == null ? -1 : View.IndexOf(value); }
        }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (selectedIndex >= View.Count) selectedIndex = -1;
        }
    }

    public class ListBox : Selector { }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        internal override string Show() { return Source == null ? null : Source.ToString(); }
    }

    public class ProgressBar : Control
    {
        /// <summary>
        /// Value is stored as given here, whereas Silverlight's ProgressBar coerces it into the
        /// range from Minimum to Maximum, so a value above Maximum reads back as Maximum there.
        /// </summary>
        public double Value { get; set; }
        public double Maximum { get; set; } = 100;
        public bool IsIndeterminate { get; set; }
        internal override string Show() { return Value + "/" + Maximum; }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}
