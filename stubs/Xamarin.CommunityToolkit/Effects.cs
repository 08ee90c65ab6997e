// Stands in for Xamarin.CommunityToolkit (not served here): touch commands, and the look-only shadow and corners.
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    /// <summary>A tap on a view runs its Command with its CommandParameter, through a tap recognizer added once (marked by its ClassId).</summary>
    public static class TouchEffect
    {
        /// <summary>
        /// Only a tap runs the command here. The toolkit's long-press commands and pressed-state
        /// animations, such as PressedScale and PressedOpacity, are not present in this stub.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null, propertyChanged: OnCommandChanged);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);

        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);

        public static void SetCommandParameter(BindableObject view, object value) => view.SetValue(CommandParameterProperty, value);

        static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view) || newValue == null || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.ClassId == nameof(TouchEffect)))
                return;

            view.GestureRecognizers.Add(new TapGestureRecognizer
            {
                ClassId = nameof(TouchEffect),
                Command = new Command(() =>
                {
                    var command = GetCommand(view);
                    var parameter = GetCommandParameter(view);
                    if (command?.CanExecute(parameter) == true)
                        command.Execute(parameter);
                })
            });
        }
    }

    /// <summary>Look only: holds the shadow a platform would draw.</summary>
    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);

        public static readonly BindableProperty OffsetYProperty =
            BindableProperty.CreateAttached("OffsetY", typeof(double), typeof(ShadowEffect), 0.0);

        public static readonly BindableProperty RadiusProperty =
            BindableProperty.CreateAttached("Radius", typeof(double), typeof(ShadowEffect), 0.0);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);

        public static double GetOffsetY(BindableObject view) => (double)view.GetValue(OffsetYProperty);

        public static void SetOffsetY(BindableObject view, double value) => view.SetValue(OffsetYProperty, value);

        public static double GetRadius(BindableObject view) => (double)view.GetValue(RadiusProperty);

        public static void SetRadius(BindableObject view, double value) => view.SetValue(RadiusProperty, value);
    }

    /// <summary>Look only: holds the corners a platform would round.</summary>
    public static class CornerRadiusEffect
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEffect), default(CornerRadius));

        public static CornerRadius GetCornerRadius(BindableObject view) => (CornerRadius)view.GetValue(CornerRadiusProperty);

        public static void SetCornerRadius(BindableObject view, CornerRadius value) => view.SetValue(CornerRadiusProperty, value);
    }
}
