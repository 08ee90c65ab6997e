// Stands in for Xamarin.CommunityToolkit (not served here): validation behaviours for an entry's text.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
    /// <summary>
    /// Holds only three of the toolkit's flags. Its focus-related flags, such as validating when
    /// the entry gains or loses focus, are not present in this stub.
    /// </summary>
    [Flags]
    public enum ValidationFlags
    {
        None = 0,
        ValidateOnAttaching = 1,
        ValidateOnValueChanging = 2
    }

    [Flags]
    public enum CharacterType
    {
        LowercaseLetter = 1,
        UppercaseLetter = 2,
        Letter = LowercaseLetter | UppercaseLetter,
        Digit = 4,
        Alphanumeric = Letter | Digit,
        Whitespace = 8,
        NonAlphanumericSymbol = 16,
        Any = Alphanumeric | Whitespace | NonAlphanumericSymbol
    }

    /// <summary>Checks its entry's text on the events its Flags name; IsValid is pushed to the binding, InvalidStyle shown while invalid.</summary>
    public abstract class ValidationBehavior : Behavior<InputView>
    {
        public static readonly BindableProperty IsValidProperty =
            BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(ValidationBehavior), true, BindingMode.OneWayToSource);

        /// <summary>
        /// There is no ValidStyle in this stub, unlike the toolkit. While the text is valid, the
        /// entry keeps the style it had before InvalidStyle was put on it.
        /// </summary>
        public static readonly BindableProperty InvalidStyleProperty =
            BindableProperty.Create(nameof(InvalidStyle), typeof(Style), typeof(ValidationBehavior), propertyChanged: Revalidate);

        public static readonly BindableProperty FlagsProperty =
            BindableProperty.Create(nameof(Flags), typeof(ValidationFlags), typeof(ValidationBehavior), ValidationFlags.ValidateOnAttaching | ValidationFlags.ValidateOnValueChanging);

        InputView view;
        Style validStyle;
        bool styled;

        public bool IsValid
        {
            get => (bool)GetValue(IsValidProperty);
            set => SetValue(IsValidProperty, value);
        }

        public Style InvalidStyle
        {
            get => (Style)GetValue(InvalidStyleProperty);
            set => SetValue(InvalidStyleProperty, value);
        }

        public ValidationFlags Flags
        {
            get => (ValidationFlags)GetValue(FlagsProperty);
            set => SetValue(FlagsProperty, value);
        }

        /// <summary>The behaviour that validates this one as a part of its own check.</summary>
        internal ValidationBehavior Parent { get; set; }

        protected internal abstract bool Validate(string value);

        /// <summary>For the properties a check depends on: a change checks the text again.</summary>
        protected static void Revalidate(BindableObject bindable, object oldValue, object newValue) => ((ValidationBehavior)bindable).Update();

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            bindable.TextChanged += OnTextChanged;
            if (Flags.HasFlag(ValidationFlags.ValidateOnAttaching))
                Update();
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            bindable.TextChanged -= OnTextChanged;
            if (styled)
                bindable.Style = validStyle;
            styled = false;
            view = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = view.BindingContext;

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (Flags.HasFlag(ValidationFlags.ValidateOnValueChanging))
                Update();
        }

        void Update()
        {
            if (Parent != null)
            {
                Parent.Update();
                return;
            }
            if (view == null)
                return;

            IsValid = Validate(view.Text);
            if (!IsValid && InvalidStyle != null && !styled)
            {
                validStyle = view.Style;
                view.Style = InvalidStyle;
                styled = true;
            }
            else if (IsValid && styled)
            {
                view.Style = validStyle;
                styled = false;
            }
        }
    }

    public class TextValidationBehavior : ValidationBehavior
    {
        public static readonly BindableProperty MinimumLengthProperty =
            BindableProperty.Create(nameof(MinimumLength), typeof(int), typeof(TextValidationBehavior), 0, propertyChanged: Revalidate);

        public static readonly BindableProperty MaximumLengthProperty =
            BindableProperty.Create(nameof(MaximumLength), typeof(int), typeof(TextValidationBehavior), int.MaxValue, propertyChanged: Revalidate);

        public int MinimumLength
        {
            get => (int)GetValue(MinimumLengthProperty);
            set => SetValue(MinimumLengthProperty, value);
        }

        public int MaximumLength
        {
            get => (int)GetValue(MaximumLengthProperty);
            set => SetValue(MaximumLengthProperty, value);
        }

        protected internal override bool Validate(string value)
        {
            var length = value?.Length ?? 0;
            return length >= MinimumLength && length <= MaximumLength;
        }
    }

    /// <summary>
    /// Derives straight from ValidationBehavior here. The toolkit's version builds on
    /// TextValidationBehavior, so this one has no MinimumLength or MaximumLength of its own.
    /// </summary>
    public class CharactersValidationBehavior : ValidationBehavior
    {
        public static readonly BindableProperty CharacterTypeProperty =
            BindableProperty.Create(nameof(CharacterType), typeof(CharacterType), typeof(CharactersValidationBehavior), CharacterType.Any, propertyChanged: Revalidate);

        public static readonly BindableProperty MinimumCharacterCountProperty =
            BindableProperty.Create(nameof(MinimumCharacterCount), typeof(int), typeof(CharactersValidationBehavior), 0, propertyChanged: Revalidate);

        public static readonly BindableProperty MaximumCharacterCountProperty =
            BindableProperty.Create(nameof(MaximumCharacterCount), typeof(int), typeof(CharactersValidationBehavior), int.MaxValue, propertyChanged: Revalidate);

        public CharacterType CharacterType
        {
            get => (CharacterType)GetValue(CharacterTypeProperty);
            set => SetValue(CharacterTypeProperty, value);
        }

        public int MinimumCharacterCount
        {
            get => (int)GetValue(MinimumCharacterCountProperty);
            set => SetValue(MinimumCharacterCountProperty, value);
        }

        public int MaximumCharacterCount
        {
            get => (int)GetValue(MaximumCharacterCountProperty);
            set => SetValue(MaximumCharacterCountProperty, value);
        }

        protected internal override bool Validate(string value)
        {
            var count = (value ?? string.Empty).Count(c => (TypeOf(c) & CharacterType) != 0);
            return count >= MinimumCharacterCount && count <= MaximumCharacterCount;
        }

        static CharacterType TypeOf(char c) =>
            char.IsLower(c) ? CharacterType.LowercaseLetter
            : char.IsUpper(c) ? CharacterType.UppercaseLetter
            : char.IsLetter(c) ? CharacterType.Letter
            : char.IsDigit(c) ? CharacterType.Digit
            : char.IsWhiteSpace(c) ? CharacterType.Whitespace
            : CharacterType.NonAlphanumericSymbol;
    }

    public class RequiredStringValidationBehavior : ValidationBehavior
    {
        public static readonly BindableProperty RequiredStringProperty =
            BindableProperty.Create(nameof(RequiredString), typeof(string), typeof(RequiredStringValidationBehavior), propertyChanged: Revalidate);

        public string RequiredString
        {
            get => (string)GetValue(RequiredStringProperty);
            set => SetValue(RequiredStringProperty, value);
        }

        protected internal override bool Validate(string value) => value == RequiredString;
    }

    /// <summary>Valid when all the behaviours it holds are; each of them gets its own IsValid.</summary>
    [ContentProperty(nameof(Children))]
    public class MultiValidationBehavior : ValidationBehavior
    {
        /// <summary>
        /// Only each child's IsValid is set. The toolkit's Errors list and per-child Error values
        /// are not kept in this stub.
        /// </summary>
        public IList<ValidationBehavior> Children { get; } = new List<ValidationBehavior>();

        protected override void OnAttachedTo(InputView bindable)
        {
            foreach (var child in Children)
                child.Parent = this;
            base.OnAttachedTo(bindable);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in Children)
                child.BindingContext = BindingContext;
        }

        protected internal override bool Validate(string value)
        {
            var valid = true;
            foreach (var child in Children)
            {
                child.IsValid = child.Validate(value);
                valid &= child.IsValid;
            }
            return valid;
        }
    }
}
