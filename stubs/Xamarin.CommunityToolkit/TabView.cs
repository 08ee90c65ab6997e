// Stands in for Xamarin.CommunityToolkit (not served here): tabs made of plain Forms views, a strip of buttons over the items.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public enum TabStripPlacement { Top, Bottom }

    /// <summary>Shows the selected item's content; a tap on an item's button in the strip selects it.</summary>
    [ContentProperty(nameof(TabItems))]
    public class TabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), 0, BindingMode.TwoWay, propertyChanged: OnLookChanged);

        public static readonly BindableProperty TabIndicatorColorProperty =
            BindableProperty.Create(nameof(TabIndicatorColor), typeof(Color), typeof(TabView), Color.Default, propertyChanged: OnLookChanged);

        public static readonly BindableProperty TabStripHeightProperty =
            BindableProperty.Create(nameof(TabStripHeight), typeof(double), typeof(TabView), 48.0, propertyChanged: OnLookChanged);

        public static readonly BindableProperty TabStripPlacementProperty =
            BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top, propertyChanged: OnLookChanged);

        /// <summary>
        /// Unlike the toolkit's TabView, there is no swiping between tabs and no icons or badges on
        /// the tab buttons. A tab changes only through its button or SelectedIndex.
        /// </summary>
        readonly Grid strip = new Grid { ColumnSpacing = 0 };
        readonly Grid items = new Grid();
        readonly Grid layout = new Grid { RowSpacing = 0 };

        public TabView()
        {
            TabItems.CollectionChanged += OnTabItemsChanged;
            layout.Children.Add(strip);
            layout.Children.Add(items);
            Content = layout;
            Update();
        }

        public ObservableCollection<TabViewItem> TabItems { get; } = new ObservableCollection<TabViewItem>();

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public Color TabIndicatorColor
        {
            get => (Color)GetValue(TabIndicatorColorProperty);
            set => SetValue(TabIndicatorColorProperty, value);
        }

        public double TabStripHeight
        {
            get => (double)GetValue(TabStripHeightProperty);
            set => SetValue(TabStripHeightProperty, value);
        }

        public TabStripPlacement TabStripPlacement
        {
            get => (TabStripPlacement)GetValue(TabStripPlacementProperty);
            set => SetValue(TabStripPlacementProperty, value);
        }

        static void OnLookChanged(BindableObject bindable, object oldValue, object newValue) => ((TabView)bindable).Update();

        void OnTabItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (TabViewItem item in e.OldItems ?? new TabViewItem[0])
                item.PropertyChanged -= OnItemPropertyChanged;
            foreach (TabViewItem item in e.NewItems ?? new TabViewItem[0])
                item.PropertyChanged += OnItemPropertyChanged;

            // Each item gets a column in the strip: its button, and under it the indicator of the selected one.
            strip.Children.Clear();
            strip.ColumnDefinitions.Clear();
            items.Children.Clear();
            for (var i = 0; i < TabItems.Count; i++)
            {
                var item = TabItems[i];
                var index = i;
                var button = new Button { BackgroundColor = Color.Transparent, Command = new Command(() => SelectedIndex = index) };
                button.SetBinding(Button.TextProperty, new Binding(nameof(TabViewItem.Text), source: item));
                button.SetBinding(Button.FontFamilyProperty, new Binding(nameof(TabViewItem.FontFamily), source: item));
                button.SetBinding(Button.FontSizeProperty, new Binding(nameof(TabViewItem.FontSize), source: item));
                strip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                strip.Children.Add(button, i, 0);
                strip.Children.Add(new BoxView { HeightRequest = 2, VerticalOptions = LayoutOptions.End }, i, 0);
                items.Children.Add(item);
            }
            Update();
        }

        void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TabViewItem.TextColor) || e.PropertyName == nameof(TabViewItem.TextColorSelected))
                Update();
        }

        void Update()
        {
            var top = TabStripPlacement == TabStripPlacement.Top;
            layout.RowDefinitions.Clear();
            layout.RowDefinitions.Add(new RowDefinition { Height = top ? new GridLength(TabStripHeight) : GridLength.Star });
            layout.RowDefinitions.Add(new RowDefinition { Height = top ? GridLength.Star : new GridLength(TabStripHeight) });
            Grid.SetRow(strip, top ? 0 : 1);
            Grid.SetRow(items, top ? 1 : 0);

            for (var i = 0; i < TabItems.Count; i++)
            {
                var item = TabItems[i];
                var selected = i == SelectedIndex;
                item.IsVisible = selected;
                ((Button)strip.Children[2 * i]).TextColor = selected ? item.TextColorSelected : item.TextColor;
                strip.Children[2 * i + 1].BackgroundColor = TabIndicatorColor;
                strip.Children[2 * i + 1].IsVisible = selected;
            }
        }
    }

    /// <summary>One tab: the strip shows its Text, the view shows its Content while it is selected.</summary>
    public class TabViewItem : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem), null);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty TextColorSelectedProperty =
            BindableProperty.Create(nameof(TextColorSelected), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(TabViewItem), null);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabViewItem), 14.0); // Android's default text size

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color TextColorSelected
        {
            get => (Color)GetValue(TextColorSelectedProperty);
            set => SetValue(TextColorSelectedProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
    }
}
