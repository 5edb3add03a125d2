/*
 * Registers an attached ChangeHistory property owned by AttachedProperties, and exposes typed
 * accessors that read or write an EditableDataModelChangeHistoryEntry on an EditableDataModel.
 */
using System.Windows;

namespace Calvivan.Wpf.Core.DataModels
{
    public class AttachedProperties : DependencyObject
    {
        public static readonly DependencyProperty ChangeHistoryProperty;
        static AttachedProperties()
        {
            ChangeHistoryProperty = DependencyProperty.RegisterAttached("ChangeHistory",
                typeof(EditableDataModelChangeHistoryEntry), typeof(AttachedProperties));
        }

        public static EditableDataModelChangeHistoryEntry GetChangeHistory(EditableDataModel editableDataModel)
        {
            // Returns null when nothing was set, because the property is registered without
            // metadata and so defaults to null.
            return (EditableDataModelChangeHistoryEntry)editableDataModel.GetValue(ChangeHistoryProperty);
        }

        public static void SetChangeHistory(EditableDataModel editableDataModel, EditableDataModelChangeHistoryEntry value)
        {
            editableDataModel.SetValue(ChangeHistoryProperty, value);
        }
    }
}
