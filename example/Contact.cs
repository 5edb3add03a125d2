/*
 * Declares the example's contact: a kind enumeration whose members carry Description texts, and an
 * EditableDataModel whose name, email and kind are dependency properties registered through
 * RegisterTracked, two of them with validator attributes.
 */
using Calvivan.Wpf.Core.DataModels;
using Calvivan.Wpf.Core.DataModels.Validation.Attributes;
using System.ComponentModel;
using System.Windows;

namespace Calvivan.Wpf.Core.Example
{
    public enum ContactKind
    {
        [Description("Private person")] Private,
        [Description("Business partner")] Business,
    }

    public class Contact : EditableDataModel
    {
        /// <summary>
        /// Each registration takes its name from nameof, so renaming a wrapper keeps the registered
        /// name in step with it.
        /// </summary>
        public static readonly DependencyProperty NameProperty = RegisterTracked(nameof(Name), typeof(string), typeof(Contact));
        public static readonly DependencyProperty EmailProperty = RegisterTracked(nameof(Email), typeof(string), typeof(Contact));
        public static readonly DependencyProperty KindProperty = RegisterTracked(nameof(Kind), typeof(ContactKind), typeof(Contact));

        [PersonNameValidator]
        public string Name
        {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }

        [EmailValidator]
        public string Email
        {
            get => (string)GetValue(EmailProperty);
            set => SetValue(EmailProperty, value);
        }

        /// <summary>
        /// Kind carries no validator attribute, unlike Name and Email.
        /// </summary>
        public ContactKind Kind
        {
            get => (ContactKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
