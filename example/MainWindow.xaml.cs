/*
 * Builds the example window around one Contact. Three DelegateCommands save the edits, revert
 * them, or switch between an edit view and a list of the changes made since the original values.
 * The window subscribes to the contact's change, validity, save and revert events so that Save and
 * Revert re-query whether they may run.
 */
using Calvivan.Wpf.Core.Commands;
using Calvivan.Wpf.Core.DataModels;
using System.Windows;

namespace Calvivan.Wpf.Core.Example
{
    public partial class MainWindow : Window
    {
        public MainWindow(Contact contact)
        {
            Contact = contact;
            // Save needs both unsaved edits and a valid model, so an edited but invalid email
            // keeps it disabled.
            SaveCommand = new DelegateCommand(_ => contact.SaveChanges(), _ => contact.HasChanges && contact.IsValid);
            RevertCommand = new DelegateCommand(_ => contact.RevertChanges(), _ => contact.HasChanges);
            SwitchViewCommand = new DelegateCommand(_ => SwitchView());
            // Edits and validation change what Save and Revert may do, and so do saving and
            // reverting, which leave HasChanges false without raising ModelPropertyChanged.
            contact.ModelPropertyChanged += (property, newValue) => RaiseCanExecuteChanged();
            contact.ValidityChanged += RaiseCanExecuteChanged;
            contact.ChangesSaved += RaiseCanExecuteChanged;
            contact.ChangesReverted += RaiseCanExecuteChanged;
            InitializeComponent();
            // The window is its own data context, so bindings reach Contact and the three commands
            // through its properties.
            DataContext = this;
        }

        public Contact Contact { get; }
        public DelegateCommand SaveCommand { get; }
        public DelegateCommand RevertCommand { get; }
        public DelegateCommand SwitchViewCommand { get; }

        private void RaiseCanExecuteChanged()
        {
            SaveCommand.RaiseCanExecuteChanged();
            RevertCommand.RaiseCanExecuteChanged();
        }

        private void SwitchView()
        {
            if (Host.ActiveViewName == ChangesView.Name)
            {
                Host.ActiveViewName = EditView.Name;
                return;
            }
            // The change list is rebuilt by a fresh comparison with the original values on every
            // switch to the changes view, so it shows edits made since the last visit.
            ChangesView.DataContext = EditableDataModelChangeHistory.CompareOriginal(Contact).ChangedItems;
            Host.ActiveViewName = ChangesView.Name;
        }
    }
}
