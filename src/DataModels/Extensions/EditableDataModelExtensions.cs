/*
 * Builds new EditableDataModel instances from existing ones: GetOriginal rebuilds one from the
 * recorded original property values, and Clone copies the current tracked values. Both create the
 * target with Activator.CreateInstance, so T needs a public parameterless constructor. Both pass
 * every value through the source's DeepCopyPropertyValue. Clone finishes through Initialize, which
 * runs BeginInit then EndInit. GetOriginal instead writes values with _canTrack off and clears
 * HasChanges itself, and wires copied collections so that their edits report back to the source
 * model.
 */
using Calvivan.Wpf.Core.DataModels.Attributes;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Calvivan.Wpf.Core.DataModels.Extensions
{
    public static class EditableDataModelExtensions
    {
        #region Extensions

        /// <summary>
        /// Immediately completes the initialization steps for the editable data model.
        /// </summary>
        /// <typeparam name="T">The editable data model type.</typeparam>
        /// <param name="editableDataModel">The editable data model.</param>
        /// <returns>The initialized editable data model.</returns>
        public static T Initialize<T>(this T editableDataModel) where T : EditableDataModel
        {
            // BeginInit and EndInit run back to back with nothing set between them. The same
            // instance is returned so the call can be chained, as Clone does.
            editableDataModel.BeginInit();
            editableDataModel.EndInit();
            return editableDataModel;
        }

        /// <summary>
        /// Gets the original instance of the editable data model.
        /// </summary>
        /// <typeparam name="T">The editable data model type.</typeparam>
        /// <param name="editableDataModel">The editable data model.</param>
        /// <returns>A new editable data model with <see cref="EditableDataModel.OriginalPropertyValues"/> properties copied to their respective tracked property.</returns>
        public static T GetOriginal<T>(this T editableDataModel) where T : EditableDataModel
        {
            T original = Activator.CreateInstance<T>();
            // _canTrack stays false while the original values are written and is set back to true
            // only after HasChanges has been cleared.
            original._canTrack = false;
            // Each entry pairs a tracked DependencyProperty with its recorded value, and the value
            // passes through the source's DeepCopyPropertyValue before use.
            for (int i = 0; i < editableDataModel._originalPropertyValues.Count; ++i)
            {
                DependencyProperty originalTrackedProperty = editableDataModel._originalPropertyValues.ElementAt(i).Key;
                object originalPropertyValue = editableDataModel.DeepCopyPropertyValue(editableDataModel._originalPropertyValues.ElementAt(i).Value);

                // Keeps item subscriptions in step with collection edits. It then has the source
                // model, not the new instance, recheck changes and validity and raise
                // ModelPropertyChanged for this property.
                NotifyCollectionChangedEventHandler propertyHandler = (sender, e) =>
                {
                    // Removed and replaced items stop reporting validity and property changes to the
                    // source model. A Reset carries no old items.
                    if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        for (int k = 0; k < e.OldItems?.Count; k++)
                            if (e.OldItems[k] is EditableDataModel item)
                            {
                                item.ValidityChanged -= editableDataModel.editableDataModel_ValidityChanged;
                                item.ModelPropertyChanged -= editableDataModel.EditableDataModel_ModelPropertyChanged;
                            }
                    }
                    // Handlers are removed before being added, so an item that arrives again still
                    // ends up subscribed only once.
                    if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                    {
                        for (int k = 0; k < e.NewItems.Count; k++)
                            if (e.NewItems[k] is EditableDataModel item)
                            {
                                item.ValidityChanged -= editableDataModel.editableDataModel_ValidityChanged;
                                item.ModelPropertyChanged -= editableDataModel.EditableDataModel_ModelPropertyChanged;
                                item.ValidityChanged += editableDataModel.editableDataModel_ValidityChanged;
                                item.ModelPropertyChanged += editableDataModel.EditableDataModel_ModelPropertyChanged;
                            }
                    }
                    editableDataModel.CheckChanges();
                    editableDataModel.UpdateValidity();
                    editableDataModel.RaiseModelPropertyChanged(originalTrackedProperty, originalPropertyValue);
                };

                // Only collections that raise change notifications and hold EditableDataModel
                // items are wired; other values are just set.
                if (originalPropertyValue is INotifyCollectionChanged notifier)
                {
                    if (originalPropertyValue is IEnumerable<EditableDataModel> origEditDataModelItems)
                    {
                        notifier.CollectionChanged -= propertyHandler;
                        notifier.CollectionChanged += propertyHandler;
                        // Items already in the copied collection get the same single subscription
                        // to the source model as items added later.
                        for (int j = 0; j < origEditDataModelItems.Count(); j++)
                        {
                            origEditDataModelItems.ElementAt(j).ValidityChanged -= editableDataModel.editableDataModel_ValidityChanged;
                            origEditDataModelItems.ElementAt(j).ModelPropertyChanged -= editableDataModel.EditableDataModel_ModelPropertyChanged;
                            origEditDataModelItems.ElementAt(j).ValidityChanged += editableDataModel.editableDataModel_ValidityChanged;
                            origEditDataModelItems.ElementAt(j).ModelPropertyChanged += editableDataModel.EditableDataModel_ModelPropertyChanged;
                        }
                    }
                }

                original.SetTrackedValue(originalTrackedProperty, originalPropertyValue);
            }
            original.UpdateValidity();
            // Validity is computed from the restored values first, and then HasChanges is reset so
            // that the result reads as unmodified.
            original.HasChanges = false;
            original._canTrack = true;
            return original;
        }

        /// <summary>
        /// Clones the current editable data model instance.
        /// </summary>
        /// <typeparam name="T">The editable data model type.</typeparam>
        /// <param name="editableDataModel">The editable data model.</param>
        /// <returns>A deep copy of the editable data model.</returns>
        public static T Clone<T>(this T editableDataModel) where T : EditableDataModel
        {
            T clone = Activator.CreateInstance<T>();
            Type baseType = typeof(T);
            FieldInfo fi;
            do
            {
                // GetField without FlattenHierarchy does not see private static fields of base
                // types. The search therefore climbs from T through each base type until some type
                // declares _trackedProperties.
                fi = baseType.GetField(@"_trackedProperties", BindingFlags.NonPublic | BindingFlags.Static);
                baseType = baseType.BaseType;
            } while (fi == null && baseType != null);

            // Only properties owned by T or one of its bases are kept. For example, for Customer
            // deriving from Person, properties owned by Person or Customer stay and those owned by
            // Order are dropped.
            var trackedProperties = (fi.GetValue(null) as List<DependencyProperty>).Where(dp => dp.OwnerType.IsAssignableFrom(typeof(T))).ToList();
            for (int i = 0; i < trackedProperties.Count; ++i)
                clone.SetTrackedValue(trackedProperties[i], editableDataModel.DeepCopyPropertyValue(editableDataModel.GetValue(trackedProperties[i])));

            return clone.Initialize();
        }

        /// <summary>
        /// Copies an <see cref="EditableDataModel"/>—either initialized/unmodified or preserving current changes.
        /// </summary>
        /// <param name="editableDataModel">The editable data model.</param>
        /// <param name="preserveChanges">If set to <c>true</c>, preserves any current changes and does not call Initialize</param>
        /// <returns>A clone of the editableDataModel.</returns>
        public static T Clone<T>(this T editableDataModel, bool preserveChanges = false) where T : EditableDataModel
        {
            // The static EditableDataModel.Clone makes the copy: with preserveChanges it keeps the
            // source's original values; otherwise it passes through EditableDataModel.Initialize.
            return EditableDataModel.Clone(editableDataModel, preserveChanges);
        }

        #endregion Extensions
    }

}
