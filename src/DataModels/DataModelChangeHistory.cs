/*
 * Compares two EditableDataModel instances, usually a model's original snapshot and its current
 * state, and returns a tree of EditableDataModelChangeHistoryEntry nodes. It walks each dependency
 * property in EditableDataModel._trackedProperties that applies to the model's type. Nested models
 * recurse, IList properties go to CompareLists, which pairs items by an Id property or tracked
 * hash code, and other values go to CompareValues. Each node's ChangeType is derived from its
 * children after they are built. When asked, every compared model also receives its own subtree
 * through the ChangeHistory attached property.
 */
using Calvivan.Wpf.Core.DataModels.Attributes;
using Calvivan.Wpf.Core.DataModels.Extensions;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Calvivan.Wpf.Core.DataModels
{
   public static class EditableDataModelChangeHistory {
      /// <summary>
      /// The result of GetOriginal() is the old side and the model itself the new side, so Added
      /// means a value present now but absent in the original.
      /// </summary>
      public static EditableDataModelChangeHistoryEntry CompareOriginal<T>(T editableDataModel, bool includeUnchanged = false, bool applyHistoryToModel = false) where T : EditableDataModel => CompareEditableDataModel(editableDataModel.GetOriginal(), editableDataModel, includeUnchanged, applyHistoryToModel);

      public static EditableDataModelChangeHistoryEntry CompareEditableDataModel<T>(T edm1, T edm2, bool includeUnchanged = false, bool applyHistoryToModel = false) where T : EditableDataModel => EditableDataModelChangeHistoryEntry.CompareEditableDataModel(edm1, edm2, includeUnchanged, applyHistoryToModel);
   }

   /// <summary>
   /// The debugger lists each entry under its PropertyName and shows the change type, the owner
   /// type and the quoted old and new values, or null.
   /// </summary>
   [DebuggerDisplay("{_debuggerDisplay,nq}", Name = "{_debuggerName,nq}")]
   public class EditableDataModelChangeHistoryEntry {
      public enum ChangeTypes {
         None,
         Added,
         Modified,
         Removed
      }

      /// <summary>
      /// These are filled in by whoever requested the entry: a tracked property's name, or an
      /// item's list index as text. The root entry returned to public callers keeps PropertyName
      /// and PropertyOwnerType null.
      /// </summary>
      public string PropertyName { get; private set; }
      public Type PropertyValueType { get; private set; }
      public Type PropertyOwnerType { get; private set; }

      public object OldValue { get; private set; }
      public object NewValue { get; private set; }
      public ChangeTypes ChangeType { get; private set; }

      /// <summary>
      /// True only on entries built by CompareLists, whose ChangedItems hold per-item entries named
      /// by index.
      /// </summary>
      public bool IsIList { get; private set; }
      public List<EditableDataModelChangeHistoryEntry> ChangedItems { get; private set; }

      private string _debuggerDisplay => $"{{ChangeType: {ChangeType}, PropertyOwnerType: {PropertyOwnerType?.Name}, Change: [{(OldValue != null ? $"\"{OldValue}\"" : "null")} => {(NewValue != null ? $"\"{NewValue}\"" : "null")}]}}";
      private string _debuggerName => PropertyName;

      /// <summary>
      /// The private constructor guarantees ChangedItems is never null.
      /// </summary>
      private EditableDataModelChangeHistoryEntry() {
         ChangedItems = new List<EditableDataModelChangeHistoryEntry>();
      }

      /// <summary>
      /// Either model may be null, and the type is taken from whichever is present. With both null,
      /// IsAssignableFrom(null) is false for every owner type, so nothing is compared and the
      /// result is None.
      /// </summary>
      internal static EditableDataModelChangeHistoryEntry CompareEditableDataModel<T>(T edm1, T edm2, bool includeUnchanged = false, bool applyHistoryToModel = false) where T : EditableDataModel {
         EditableDataModelChangeHistoryEntry history = new EditableDataModelChangeHistoryEntry();

         Type edmType = edm1?.GetType() ?? edm2?.GetType();

         // A property applies when its owner type is the model's type or a base of it, so
         // properties registered on base models are included.
         List<DependencyProperty> depProps = EditableDataModel._trackedProperties.Where(dp => dp.OwnerType.IsAssignableFrom(edmType)).ToList();

         for (int i = 0; i < depProps.Count; i++) {
            object oldValue = edm1?.GetValue(depProps[i]);
            object newValue = edm2?.GetValue(depProps[i]);

            EditableDataModelChangeHistoryEntry entry;
            // The branch is chosen by the property's declared type rather than the runtime value,
            // and model types are checked before IList.
            if (typeof(EditableDataModel).IsAssignableFrom(depProps[i].PropertyType))
               entry = CompareEditableDataModel((EditableDataModel)oldValue, (EditableDataModel)newValue, includeUnchanged, applyHistoryToModel);
            else if (typeof(IList).IsAssignableFrom(depProps[i].PropertyType))
               entry = CompareLists((IList)oldValue, (IList)newValue, includeUnchanged, applyHistoryToModel);
            else
               entry = CompareValues(oldValue, newValue);

            // The child is labelled here. PropertyValueType comes from the runtime value and stays
            // null when both sides are null.
            entry.PropertyName = depProps[i].Name;
            entry.PropertyValueType = oldValue?.GetType() ?? newValue?.GetType();
            entry.PropertyOwnerType = edm1?.GetType() ?? edm2?.GetType();
            entry.OldValue = oldValue;
            entry.NewValue = newValue;

            if (entry.ChangeType != ChangeTypes.None || includeUnchanged)
               history.ChangedItems.Add(entry);
         }

         history.PropertyValueType = edm1?.GetType() ?? edm2?.GetType();
         history.OldValue = edm1;
         history.NewValue = edm2;

         // Presence of either side decides first, and only then are the children summarised.
         // Example: if every recorded child went from a value to null, the model is Removed even
         // though both sides exist. With includeUnchanged set, None children count as well, so any
         // model with tracked properties ends as Modified unless one side is null.
         if (edm1 != null && edm2 == null)
            history.ChangeType = ChangeTypes.Removed;
         else if (edm1 == null && edm2 != null)
            history.ChangeType = ChangeTypes.Added;
         else if (history.ChangedItems.Count == 0)
            history.ChangeType = ChangeTypes.None;
         else if (history.ChangedItems.All(e => e.ChangeType == ChangeTypes.Removed))
            history.ChangeType = ChangeTypes.Removed;
         else if (history.ChangedItems.All(e => e.ChangeType == ChangeTypes.Added))
            history.ChangeType = ChangeTypes.Added;
         else
            history.ChangeType = ChangeTypes.Modified;

         // Nested calls receive the same flag, so each nested model stores its own subtree. The
         // two top-level models share this root entry.
         if (applyHistoryToModel) {
            edm1?.SetValue(AttachedProperties.ChangeHistoryProperty, history);
            edm2?.SetValue(AttachedProperties.ChangeHistoryProperty, history);
         }

         return history;
      }

      /// <summary>
      /// List items are paired by identity, not position. When an item's type has
      /// IdPropertyAttribute, the named property is read by reflection on both sides and compared
      /// with object.Equals. Otherwise the GetTrackedHashCode(true) values must match. Items that
      /// are not EditableDataModel are skipped.
      /// </summary>
      private static EditableDataModelChangeHistoryEntry CompareLists(IList l1, IList l2, bool includeUnchanged, bool applyHistoryToModel) {
         EditableDataModelChangeHistoryEntry history = new EditableDataModelChangeHistoryEntry();
         history.IsIList = true;

         #region Original
         // First pass: old items with no partner become Removed entries. Matched pairs are
         // compared only in the second pass, so they are reported once.
         for (int i = 0; i < l1?.Count; i++) {
            if (l1[i] is EditableDataModel l1edmValue) {
               PropertyInfo idPropertyInfo;
               IEnumerable<EditableDataModel> l2q = l2?.Cast<EditableDataModel>();
               IdPropertyAttribute idAttribute = l1edmValue.GetType().GetCustomAttribute<IdPropertyAttribute>();

               EditableDataModel l2edmValue;
               if (idAttribute != null) {
                  idPropertyInfo = l1edmValue.GetType().GetProperty(idAttribute.Name);
                  l2edmValue = l2q?.FirstOrDefault((edm) => Equals(edm.GetType().GetProperty(idAttribute.Name).GetValue(edm), idPropertyInfo.GetValue(l1edmValue)));
               } else
                  l2edmValue = l2q?.FirstOrDefault((edm) => edm.GetTrackedHashCode(true) == l1edmValue.GetTrackedHashCode(true));

               if (l2edmValue == null) {
                  // includeUnchanged is forced to true so that a removed item's entry lists all of
                  // its tracked properties.
                  EditableDataModelChangeHistoryEntry entry = CompareEditableDataModel(l1edmValue, (EditableDataModel)null, true, applyHistoryToModel);
                  entry.PropertyName = i.ToString();
                  entry.PropertyValueType = l1edmValue.GetType();
                  entry.PropertyOwnerType = l1.GetType();
                  entry.OldValue = l1edmValue;
                  entry.NewValue = l2edmValue;

                  history.ChangedItems.Add(entry);
               }
            }
         }

         // Second pass: unmatched new items become Added entries and matched pairs are compared.
         // Entries are named by their index in the new list, so a reordering alone produces no
         // entry.
         for (int i = 0; i < l2?.Count; i++) {
            if (l2[i] is EditableDataModel l2edmValue) {
               PropertyInfo idPropertyInfo;
               IEnumerable<EditableDataModel> l1q = l1?.Cast<EditableDataModel>();
               IdPropertyAttribute idAttribute = l2edmValue.GetType().GetCustomAttribute<IdPropertyAttribute>();

               EditableDataModel l1edmValue;
               if (idAttribute != null) {
                  idPropertyInfo = l2edmValue.GetType().GetProperty(idAttribute.Name);
                  l1edmValue = l1q?.FirstOrDefault((edm) => Equals(edm.GetType().GetProperty(idAttribute.Name).GetValue(edm), idPropertyInfo.GetValue(l2edmValue)));
               } else
                  l1edmValue = l1q?.FirstOrDefault((edm) => edm.GetTrackedHashCode(true) == l2edmValue.GetTrackedHashCode(true));

               if (l1edmValue == null) {
                  EditableDataModelChangeHistoryEntry entry = CompareEditableDataModel(null, l2edmValue, includeUnchanged, applyHistoryToModel);
                  entry.PropertyName = i.ToString();
                  entry.PropertyValueType = l2edmValue.GetType();
                  entry.PropertyOwnerType = l2.GetType();
                  entry.OldValue = l1edmValue;
                  entry.NewValue = l2edmValue;

                  history.ChangedItems.Add(entry);
               } else {
                  EditableDataModelChangeHistoryEntry entry = CompareEditableDataModel(l1edmValue, l2edmValue, includeUnchanged, applyHistoryToModel);
                  entry.PropertyName = i.ToString();
                  entry.PropertyValueType = l2edmValue.GetType();
                  entry.PropertyOwnerType = l1.GetType();
                  entry.OldValue = l1edmValue;
                  entry.NewValue = l2edmValue;

                  // Unchanged matched items are dropped even when includeUnchanged is set.
                  if (entry.ChangeType != ChangeTypes.None) {
                     history.ChangedItems.Add(entry);
                  }
               }
            }
         }
         #endregion

         // A list is never Added or Removed as a whole. Example: old [A, B] against new [B],
         // matched by Id, gives one Removed entry named "0", and the list is Modified.
         if (history.ChangedItems.Count == 0)
            history.ChangeType = ChangeTypes.None;
         else
            history.ChangeType = ChangeTypes.Modified;
         return history;
      }

      /// <summary>
      /// The null checks run before Equals, so Equals is never called on null. Equals is the
      /// runtime override, so a boxed int 1 against a long 1 counts as Modified.
      /// </summary>
      private static EditableDataModelChangeHistoryEntry CompareValues(object v1, object v2) {
         EditableDataModelChangeHistoryEntry history = new EditableDataModelChangeHistoryEntry();

         if (v1 == null && v2 == null)
            history.ChangeType = ChangeTypes.None;
         else if (v1 == null && v2 != null)
            history.ChangeType = ChangeTypes.Added;
         else if (v1 != null && v2 == null)
            history.ChangeType = ChangeTypes.Removed;
         else if (!v1.Equals(v2))
            history.ChangeType = ChangeTypes.Modified;
         else
            history.ChangeType = ChangeTypes.None;

         return history;
      }
   }
}
