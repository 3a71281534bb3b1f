/*
 * Lets XAML switch the input method on or off for the text box inside an editable ComboBox,
 * through an attached bool property that defaults to true. A static rule that matches a TextBox
 * named PART_EditableTextBox is built once. Each change of the property adds a Loaded handler. If
 * the combo box is editable, that handler finds the matching descendant and copies the new value
 * onto InputMethod.IsInputMethodEnabledProperty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AboutWpfControl.Behaviors
{
    public static class ComboBoxImeBehavior
    {
        static IMatchUIElementRule textBoxMatchRule;
        static ComboBoxImeBehavior()
        {
            var typeRule = new TypeMatchUIElementRule(typeof(TextBox));
            var nameRule = new NameMatchUIElementRule("PART_EditableTextBox");
            textBoxMatchRule = new AndMatchUIElementRule(new IMatchUIElementRule[] { typeRule, nameRule });
        }

        public static readonly DependencyProperty IsInputMethodEnabledProperty =
            DependencyProperty.RegisterAttached("IsInputMethodEnabled", typeof(bool), typeof(ComboBoxImeBehavior), new UIPropertyMetadata(true, OnIsInputMethodEnabledChanged));

        public static bool GetIsInputMethodEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsInputMethodEnabledProperty);
        }

        public static void SetIsInputMethodEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsInputMethodEnabledProperty, value);
        }

        private static void OnIsInputMethodEnabledChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // The cast throws if the property is set on anything other than a ComboBox.
            var comboBox = (ComboBox)obj;
            comboBox.Loaded += (s, e) =>
            {
                if (!comboBox.IsEditable)
                {
                    return;
                }

                // The search waits for Loaded so that the applied template's PART_EditableTextBox
                // already exists.
                var textBox = UIChildFinder.FindDescendant(comboBox, textBoxMatchRule);
                textBox.SetValue(InputMethod.IsInputMethodEnabledProperty, args.NewValue);
            };
        }
    }
}
