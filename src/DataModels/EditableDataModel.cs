using Calvivan.Wpf.Core.DataModels.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;

namespace Calvivan.Wpf.Core.DataModels
{
    /// <summary>
    /// Subclasses register their properties in static fields with RegisterTracked or
    /// RegisterReadOnlyTracked. Each instance must then go through BeginInit and EndInit, or the
    /// static Initialize, before changes are tracked. Until then _canTrack is false, and IsValid
    /// keeps its registered default of false.
    /// </summary>
    public abstract class EditableDataModel : DependencyObject, IDataErrorInfo, ISupportInitialize, ICloneable, IEditableObject
    {
        // Dependency property keys
        #region DependencyPropertyKeys
        public static readonly DependencyPropertyKey HasChangesPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(HasChanges), typeof(bool), typeof(EditableDataModel), null);
        /// <summary>
        /// The metadata routes every change of IsValid to IsValidPropertyChanged. WPF calls that
        /// callback only when the stored value actually changes, so ValidityChanged marks a
        /// transition rather than every recheck.
        /// </summary>
        public static readonly DependencyPropertyKey IsValidPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsValid), typeof(bool), typeof(EditableDataModel), new PropertyMetadata(new PropertyChangedCallback(IsValidPropertyChanged)));
        /// <summary>
        /// Typed as IDictionary, but the constructor fills it with a Dictionary&lt;string,
        /// string&gt;. It is keyed by property name and holds the first DataAnnotations error
        /// message for each property that is currently invalid.
        /// </summary>
        public static readonly DependencyPropertyKey ValidationErrorsPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(ValidationErrors), typeof(IDictionary), typeof(EditableDataModel), null);
        #endregion
        // Dependency properties
        #region DependencyProperties
        public static readonly DependencyProperty HasChangesProperty = HasChangesPropertyKey.DependencyProperty;
        public static readonly DependencyProperty IsValidProperty = IsValidPropertyKey.DependencyProperty;
        public static readonly DependencyProperty ValidationErrorsProperty = ValidationErrorsPropertyKey.DependencyProperty;
        #endregion
        // Tracking settings
        #region TrackingControl
        static internal List<DependencyProperty> _trackedProperties;
        /// <summary>
        /// Both lists are static and shared by every subclass. _trackedProperties holds each
        /// property registered through the tracked helpers, so instance code filters it by owner
        /// type. _trackedPropertyKeys holds only the keys of the read-only ones, which
        /// SetTrackedValue needs to write them.
        /// </summary>
        static internal List<DependencyPropertyKey> _trackedPropertyKeys;
        #endregion
        // Event delegate types
        #region EventDelegates
        public delegate void ValidityChangedHandler();
        /// <summary>
        /// The property passed with the event may belong to a nested child model rather than to the
        /// instance that raises it, because parents re-raise their children's events.
        /// </summary>
        public delegate void ModelPropertyChangedHandler(DependencyProperty p, object newValue);
        public delegate void ChangesRevertingHandler();
        public delegate void ChangesRevertedHandler();
        public delegate void ChangesSavingHandler();
        public delegate void ChangesSavedHandler();
        #endregion
        // State & property values
        #region State
        // Property values before changes
        internal Dictionary<DependencyProperty, object> _originalPropertyValues;
        // The collection changed handler that each tracked collection property holds now
        private Dictionary<DependencyProperty, NotifyCollectionChangedEventHandler> _collectionChangedHandlers;
        // Track changes made to properties
        internal bool _canTrack = false;
        /// <summary>
        /// A value indicating whether or not the object has changes
        /// </summary>
        public bool HasChanges
        {
            get { return (bool)GetValue(HasChangesProperty); }
            protected internal set { SetValue(HasChangesPropertyKey, value); }
        }
        /// <summary>
        /// A value indicating whether the object is in a valid state
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }
        /// <summary>
        /// A value indicating whether the object has been initialized after the begin init call
        /// </summary>
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Validation errors
        /// </summary>
        public IDictionary ValidationErrors
        {
            get { return (IDictionary)GetValue(ValidationErrorsProperty); }
            private set { SetValue(ValidationErrorsPropertyKey, value); }
        }
        #endregion
        // Events
        #region Events
        /// <summary>
        /// Validity changed event raises when the overall object validity changes (valid vs not valid)
        /// </summary>
        public event ValidityChangedHandler ValidityChanged;
        /// <summary>
        /// Raised when tracking is on and a tracked property of this model changes, when a
        /// subscribed child model reports a change, or when an observed collection changes its
        /// membership.
        /// </summary>
        public event ModelPropertyChangedHandler ModelPropertyChanged;
        /// <summary>
        /// ChangesReverting and ChangesReverted bracket RevertChanges, and ChangesSaving and
        /// ChangesSaved bracket SaveChanges. Both -ing events fire before tracking is switched off,
        /// so their handlers still see the edited values.
        /// </summary>
        public event ChangesRevertingHandler ChangesReverting;
        public event ChangesRevertedHandler ChangesReverted;
        public event ChangesSavingHandler ChangesSaving;
        public event ChangesSavedHandler ChangesSaved;
        #endregion
        // Constructors
        #region Constructors
        static EditableDataModel()
        {
            // Static initialization for tracked properties
            _trackedProperties = new List<DependencyProperty>();
            // The explicit static constructor runs before any static member of this class is first
            // used. The lists therefore exist before a subclass's static field initializers call
            // RegisterTracked.
            _trackedPropertyKeys = new List<DependencyPropertyKey>();
        }
        /// <summary>
        /// The baseline starts empty here. This lets a new instance run EndInit once without
        /// BeginInit, which DeepCopyPropertyValue relies on for cloned models.
        /// </summary>
        public EditableDataModel()
        {
            ValidationErrors = new Dictionary<string, string>();
            _originalPropertyValues = new Dictionary<DependencyProperty, object>();
            _collectionChangedHandlers = new Dictionary<DependencyProperty, NotifyCollectionChangedEventHandler>();
        }
        #endregion
        // Change management
        #region ChangeManagement
        /// <summary>
        /// Begin init allows the object to change without triggering change logic
        /// This applies for initialization etc
        /// </summary>
        public void BeginInit()
        {
            // A fresh dictionary is needed because EndInit adds each property with Dictionary.Add,
            // which throws on a key that is already present. Calling EndInit twice without
            // BeginInit in between would therefore fail.
            _originalPropertyValues = new Dictionary<DependencyProperty, object>();
            // With tracking off, CheckDependencyPropertyChanges and CheckChanges do nothing.
            // Values set during initialization neither mark changes nor hook child events; EndInit
            // does the hooking for the final values.
            _canTrack = false;
        }
        /// <summary>
        /// End init returns change logic and sets the current property 
        /// values as the new original property values
        /// </summary>
        public void EndInit()
        {
            // Go through each property and track the original value...
            // If the value raises property changed, we need to subscribe to that object's change...
            for (int i = 0; i < _trackedProperties.Count; i++)
            {
                DependencyProperty p = _trackedProperties[i];
                // The static list holds properties of every subclass. Only properties owned by
                // this runtime type or one of its bases below EditableDataModel are baselined, so
                // a model never records another subclass's properties.
                if (FindOwnerTypeForTrackedProperty(p, GetType()) is null) { continue; }
                object v = GetValue(p);
                // Each observable collection gets a handler that follows its membership. Removed
                // or replaced models are unsubscribed, and added ones are subscribed, with a
                // removal first so that no model is hooked twice. The parent then rechecks changes
                // and validity and raises ModelPropertyChanged with this property and the
                // collection instance captured here.
                if (v is INotifyCollectionChanged ncp)
                {
                    NotifyCollectionChangedEventHandler nccehandler = delegate (object sender, NotifyCollectionChangedEventArgs e)
                    {
                        if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Reset)
                        {
                            // A Reset usually carries a null OldItems. The lifted comparison oi <
                            // null is false, so the loop is simply skipped.
                            for (int oi = 0; oi < e.OldItems?.Count; oi++)
                            {
                                if (e.OldItems[oi] is EditableDataModel oldModel)
                                {
                                    oldModel.ValidityChanged -= editableDataModel_ValidityChanged;
                                    oldModel.ModelPropertyChanged -= EditableDataModel_ModelPropertyChanged;
                                }
                            }
                        }
                        if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                        {
                            for (int ni = 0; ni < e.NewItems?.Count; ni++)
                            {
                                if (e.NewItems[ni] is EditableDataModel newModel)
                                {
                                    newModel.ValidityChanged -= editableDataModel_ValidityChanged;
                                    newModel.ModelPropertyChanged -= EditableDataModel_ModelPropertyChanged;
                                    newModel.ValidityChanged += editableDataModel_ValidityChanged;
                                    newModel.ModelPropertyChanged += EditableDataModel_ModelPropertyChanged;
                                }
                            }
                        }

                        CheckChanges();
                        UpdateValidity();
                        RaiseModelPropertyChanged(p, v);
                    };
                    // For dictionaries, only the values that are models are hooked and
                    // initialized.
                    if (v is IDictionary editableDataModelDictionary)
                    {
                        IEnumerable<EditableDataModel> edms = editableDataModelDictionary.Values.OfType<EditableDataModel>();
                        if (!(edms is null))
                        {
                            for (int j = 0; j < edms.Count(); j++)
                            {
                                edms.ElementAt(j).ValidityChanged -= editableDataModel_ValidityChanged;
                                edms.ElementAt(j).ModelPropertyChanged -= EditableDataModel_ModelPropertyChanged;
                                edms.ElementAt(j).ValidityChanged += editableDataModel_ValidityChanged;
                                edms.ElementAt(j).ModelPropertyChanged += EditableDataModel_ModelPropertyChanged;
                                edms.ElementAt(j).Initialize();
                            }
                        }
                    }
                    else if (v is IEnumerable editableDataModelEnumerable)
                    {
                        IEnumerable<EditableDataModel> edms = editableDataModelEnumerable.OfType<EditableDataModel>();
                        if (!(edms is null))
                        {
                            // The handler stored for this property by an earlier EndInit,
                            // CheckDependencyPropertyChanges or RevertChanges is detached before
                            // the new one is attached. This way, running EndInit again after
                            // SaveChanges leaves one handler per collection.
                            ncp.CollectionChanged -= _collectionChangedHandlers.GetValueOrDefault(p);
                            ncp.CollectionChanged += nccehandler;
                            _collectionChangedHandlers[p] = nccehandler;

                            // OfType drops nulls and elements that are not models. Each model gets
                            // -= before +=, so a model already subscribed by an earlier EndInit is
                            // not hooked a second time.
                            for (int j = 0; j < edms.Count(); j++)
                            {
                                edms.ElementAt(j).ValidityChanged -= editableDataModel_ValidityChanged;
                                edms.ElementAt(j).ModelPropertyChanged -= EditableDataModel_ModelPropertyChanged;
                                edms.ElementAt(j).ValidityChanged += editableDataModel_ValidityChanged;
                                edms.ElementAt(j).ModelPropertyChanged += EditableDataModel_ModelPropertyChanged;
                                edms.ElementAt(j).Initialize();
                            }
                        }
                    }
                }
                // A single child model is hooked and initialized the same way. A value that is
                // both a collection and a model gets both treatments.
                if (v is EditableDataModel edm)
                {
                    edm.ValidityChanged -= editableDataModel_ValidityChanged;
                    edm.ModelPropertyChanged -= EditableDataModel_ModelPropertyChanged;
                    edm.ValidityChanged += editableDataModel_ValidityChanged;
                    edm.ModelPropertyChanged += EditableDataModel_ModelPropertyChanged;
                    edm.Initialize();
                }
                // The baseline stores a deep copy, so later in-place edits to a collection or
                // child model leave it unchanged. CheckChanges then has to compare the live value
                // with this copy by tracked hash rather than by reference.
                _originalPropertyValues.Add(p, DeepCopyPropertyValue(v));
            }
            // Validity is computed before tracking is switched on again. HasChanges is cleared
            // last because the current values are now the baseline.
            UpdateValidity();
            _canTrack = true;
            HasChanges = false;
            IsInitialized = true;
        }
        /// <summary>
        /// Walks up from the given type toward EditableDataModel and returns the runtime type when
        /// some class along the way is the property's OwnerType; otherwise it returns null.
        /// Example: for class B : A : EditableDataModel, a property owned by A matches on the
        /// second step, while one owned by an unrelated class reaches EditableDataModel and gives
        /// null.
        /// </summary>
        private Type FindOwnerTypeForTrackedProperty(DependencyProperty trackedProperty, Type editableDataModelType)
        {
            if (editableDataModelType == typeof(EditableDataModel)) { return null; }
            if (trackedProperty.OwnerType == editableDataModelType) { return GetType(); }
            return FindOwnerTypeForTrackedProperty(trackedProperty, editableDataModelType.BaseType);
        }
        /// <summary>
        /// Initialize method for editable datamodel derived classes to allow
        /// an object to be initialized and returned with method chaining.
        /// </summary>
        /// <typeparam name="T">Derived Editable Data Model</typeparam>
        /// <param name="editableDataModel">Derived Editable Data Model</param>
        /// <returns>Derived Editable Data Model</returns>
        public static T Initialize<T>(T editableDataModel) where T : EditableDataModel
        {
            // Throws ArgumentNullException for null. Otherwise it runs BeginInit and then EndInit,
            // so the current values become the baseline, and returns the same instance so that
            // construction can be chained.
            if (editableDataModel is null) { throw new ArgumentNullException(nameof(editableDataModel)); }
            editableDataModel.BeginInit();
            editableDataModel.EndInit();
            return editableDataModel;
        }
        /// <summary>
        /// Subscribed on child models. A child's property change makes this parent recompute
        /// HasChanges and re-raise the event with the child's property, so notifications climb
        /// through every level of nesting.
        /// </summary>
        internal void EditableDataModel_ModelPropertyChanged(DependencyProperty property, object newValue)
        {
            CheckChanges();
            RaiseModelPropertyChanged(property, newValue);
        }
        #endregion
        // Editable object support
        #region EditableObjectSupport
        void IEditableObject.BeginEdit()
        {
            // Do Nothing
        }
        void IEditableObject.EndEdit()
        {
            // Do Nothing
        }
        void IEditableObject.CancelEdit()
        {
            // Do Nothing
        }
        #endregion
        // Validity support
        #region ValidityCheck
        // When IsValid has changed, we need to raise the ValidityChanged event
        private static void IsValidPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Raising the instance event from this static callback means ValidityChanged fires
            // once per IsValid transition, and that is the event parent models listen to.
            if (d is EditableDataModel editableDataModel) { editableDataModel.RaiseValidityChanged(); }
        }
        #endregion
        // Dependency property registration
        #region DependencyPropertyRegistration
        protected static DependencyProperty RegisterTracked(string name, Type propertyType, Type ownerType)
            => RegisterTracked(name, propertyType, ownerType, null, null);
        protected static DependencyProperty RegisterTracked(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
            => RegisterTracked(name, propertyType, ownerType, typeMetadata, null);
        /// <summary>
        /// Registers a normal dependency property and adds it to the tracked list. The caller's
        /// metadata supplies the default value and the extra callbacks.
        /// </summary>
        protected static DependencyProperty RegisterTracked(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata, ValidateValueCallback validateValueCallback)
        {
            object defaultValue;
            // Without metadata, a value type gets a new instance of its own type as default (0,
            // false and so on) and a reference type gets null. The default therefore matches the
            // property type.
            if (typeMetadata is not null) { defaultValue = typeMetadata.DefaultValue; }
            else { defaultValue = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null; }
            // The caller's change callback is wrapped so that tracking runs first and the caller's
            // callback second; the caller's coerce callback is kept.
            PropertyMetadata metadata = new PropertyMetadata(defaultValue,
                delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                    CheckDependencyPropertyChanges(d, e);
                    typeMetadata?.PropertyChangedCallback?.Invoke(d, e);
                },
                typeMetadata?.CoerceValueCallback);
            DependencyProperty dependencyProperty = DependencyProperty.Register(name, propertyType, ownerType, metadata, validateValueCallback);
            // Instance code later finds its own properties by filtering this shared list by owner
            // type.
            _trackedProperties.Add(dependencyProperty);
            return dependencyProperty;
        }
        protected static DependencyPropertyKey RegisterReadOnlyTracked(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
            => RegisterReadOnlyTracked(name, propertyType, ownerType, typeMetadata, null);
        /// <summary>
        /// Read-only variant. The property goes into the tracked list and its key into
        /// _trackedPropertyKeys, which lets RevertChanges write the value back through
        /// SetTrackedValue.
        /// </summary>
        protected static DependencyPropertyKey RegisterReadOnlyTracked(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata, ValidateValueCallback validateValueCallback)
        {
            object defaultValue;
            if (typeMetadata is not null) { defaultValue = typeMetadata.DefaultValue; }
            else { defaultValue = propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null; }
            PropertyMetadata metadata = new PropertyMetadata(defaultValue,
                delegate (DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
                    CheckDependencyPropertyChanges(d, e);
                    typeMetadata?.PropertyChangedCallback?.Invoke(d, e);
                },
                typeMetadata?.CoerceValueCallback);
            DependencyPropertyKey dependencyPropertyKey = DependencyProperty.RegisterReadOnly(name, propertyType, ownerType, metadata, validateValueCallback);
            _trackedProperties.Add(dependencyPropertyKey.DependencyProperty);
            _trackedPropertyKeys.Add(dependencyPropertyKey);
            return dependencyPropertyKey;
        }
        // When a tracked dependency property has changed, we subscribe to any changes made
        // to a collection value's notify collection changed event or any object's model property changed event
        private static void CheckDependencyPropertyChanges(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableDataModel editableDataModel = d as EditableDataModel;
            // Nothing happens in the designer or while tracking is off, that is, between BeginInit
            // and EndInit and during RevertChanges.
            if (editableDataModel is not null && !DesignerProperties.GetIsInDesignMode(editableDataModel))
            {
                if (editableDataModel._canTrack)
                {
                    // Notify Collection Changed event handler which sets proper subscriptions to EDM and raises change event
                    NotifyCollectionChangedEventHandler nccehandler = delegate (object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
                    {
                        if (notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Remove || notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Replace || notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Reset)
                        {
                            for (int oi = 0; oi < notifyCollectionChangedEventArgs.OldItems?.Count; oi++)
                            {
                                if (notifyCollectionChangedEventArgs.OldItems[oi] is EditableDataModel oldModel)
                                {
                                    oldModel.ValidityChanged -= editableDataModel.editableDataModel_ValidityChanged;
                                    oldModel.ModelPropertyChanged -= editableDataModel.EditableDataModel_ModelPropertyChanged;
                                }
                            }
                        }
                        if (notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Add || notifyCollectionChangedEventArgs.Action == NotifyCollectionChangedAction.Replace)
                        {
                            for (int ni = 0; ni < notifyCollectionChangedEventArgs.NewItems?.Count; ni++)
                            {
                                if (notifyCollectionChangedEventArgs.NewItems[ni] is EditableDataModel newModel)
                                {
                                    newModel.ValidityChanged -= editableDataModel.editableDataModel_ValidityChanged;
                                    newModel.ModelPropertyChanged -= editableDataModel.EditableDataModel_ModelPropertyChanged;
                                    newModel.ValidityChanged += editableDataModel.editableDataModel_ValidityChanged;
                                    newModel.ModelPropertyChanged += editableDataModel.EditableDataModel_ModelPropertyChanged;
                                }
                            }
                        }
                        editableDataModel.CheckChanges();
                        editableDataModel.UpdateValidity();
                        editableDataModel.RaiseModelPropertyChanged(e.Property, e.NewValue);
                    };

                    // Watch for changes to lists if our tracked property contains a collection item
                    if (e.OldValue is IEnumerable)
                    {
                        // The replaced collection loses the handler recorded for this property.
                        if (e.OldValue is INotifyCollectionChanged oldNotifier)
                        { oldNotifier.CollectionChanged -= editableDataModel._collectionChangedHandlers.GetValueOrDefault(e.Property); }
                    }
                    // Only collections that raise change notifications are followed. A plain list
                    // assigned here is still compared by CheckChanges, but its elements are not
                    // subscribed.
                    if (e.NewValue is IEnumerable nEnumerable)
                    {
                        if (e.NewValue is INotifyCollectionChanged notifier)
                        {
                            IEnumerable<EditableDataModel> editableDataModels = nEnumerable.OfType<EditableDataModel>();
                            if (!(editableDataModels is null))
                            {
                                notifier.CollectionChanged -= nccehandler;
                                notifier.CollectionChanged += nccehandler;
                                editableDataModel._collectionChangedHandlers[e.Property] = nccehandler;
                                for (int i = 0; i < editableDataModels.Count(); i++)
                                {
                                    editableDataModels.ElementAt(i).ValidityChanged -= editableDataModel.editableDataModel_ValidityChanged;
                                    editableDataModels.ElementAt(i).ModelPropertyChanged -= editableDataModel.EditableDataModel_ModelPropertyChanged;
                                    editableDataModels.ElementAt(i).ValidityChanged += editableDataModel.editableDataModel_ValidityChanged;
                                    editableDataModels.ElementAt(i).ModelPropertyChanged += editableDataModel.EditableDataModel_ModelPropertyChanged;
                                }
                            }
                        }
                    }
                    // Watch for changes to a child model, and stop watching the one it replaces
                    if (e.OldValue is EditableDataModel oldChildModel)
                    {
                        // Replacing a child model detaches this parent from the old one. The -=
                        // before += on the new one keeps a model that is assigned again from being
                        // subscribed twice.
                        oldChildModel.ValidityChanged -= editableDataModel.editableDataModel_ValidityChanged;
                        oldChildModel.ModelPropertyChanged -= editableDataModel.EditableDataModel_ModelPropertyChanged;
                    }
                    if (e.NewValue is EditableDataModel newChildModel)
                    {
                        newChildModel.ValidityChanged -= editableDataModel.editableDataModel_ValidityChanged;
                        newChildModel.ModelPropertyChanged -= editableDataModel.EditableDataModel_ModelPropertyChanged;
                        newChildModel.ValidityChanged += editableDataModel.editableDataModel_ValidityChanged;
                        newChildModel.ModelPropertyChanged += editableDataModel.EditableDataModel_ModelPropertyChanged;
                    }

                    // HasChanges is recomputed against the baseline, so setting a value back to
                    // its original clears the flag again.
                    editableDataModel.CheckChanges();
                    editableDataModel.RaiseModelPropertyChanged(e.Property, e.NewValue);
                }
            }
        }
        #endregion
        // Validity and change management
        #region ValidityAndChangesCheck
        // Raise validity changed event since our IsValid dependency property has changed
        protected void RaiseValidityChanged()
        {
            ValidityChanged?.Invoke();
        }
        // Handles validity changes in child editable data model objects
        internal void editableDataModel_ValidityChanged()
        {
            // A child's validity transition makes the parent recompute, which rechecks all of its
            // children. If the parent's own IsValid then flips, its ValidityChanged reaches the
            // next parent in turn.
            UpdateValidity();
        }
        protected internal void RaiseModelPropertyChanged(DependencyProperty p, object newValue)
        {
            ModelPropertyChanged?.Invoke(p, newValue);
        }
        // Determines whether or not any tracked properties have changed since EndInit was called each and any time
        // a tracked dependency property is changed. Collections and models are held as deep copies, so they
        // compare by their tracked values
        internal void CheckChanges()
        {
            // While tracking is off, HasChanges keeps whatever EndInit or RevertChanges last set.
            if (_canTrack)
            {
                bool hasChanges = false;
                // In the first pass, a property counts as changed if its value is not Equals to
                // the baseline and it is not a list or model, or it is now null, or its tracked
                // hash differs. Example: a baseline "a" against a current "b" counts. A baseline
                // list copy and the live list fail Equals as different instances, but equal
                // element hashes keep them unchanged.
                if (_originalPropertyValues
                    .Where(i => !Equals(i.Value, GetValue(i.Key)) && (!(i.Value is IList || i.Value is EditableDataModel) || GetValue(i.Key) is null || GetTrackedHashCode(i.Value) != GetTrackedHashCode(GetValue(i.Key))))
                    .Count() > 0)
                { hasChanges = true; }
                else
                {
                    // The second pass runs only when the first pass found nothing. Each baseline
                    // value that raises collection changes is read as an IList and compared with
                    // the live list, first by count, then by model elements. An element counts as
                    // changed when it reports HasChanges itself, when the baseline slot is null,
                    // or when the tracked hashes differ.
                    Dictionary<DependencyProperty, object> tracking = _originalPropertyValues.Where(i => i.Value is INotifyCollectionChanged).ToDictionary(k => k.Key, v => v.Value);
                    for (int i = 0; i < tracking.Count(); i++)
                    {
                        IList src = (IList)tracking.ElementAt(i).Value;
                        IList dst = (IList)GetValue(tracking.ElementAt(i).Key);
                        if (src.Count != dst.Count)
                        {
                            hasChanges = true;
                            break;
                        }
                        for (int j = 0; j < dst.Count; j++)
                        {
                            if (dst[j] is EditableDataModel dstModel)
                            {
                                if (dstModel.HasChanges)
                                {
                                    hasChanges = true;
                                    // This break ends only the element loop, and the outer loop
                                    // goes on over the remaining collections. hasChanges is never
                                    // set back to false once true.
                                    break;
                                }
                                if (src[j] is null || GetTrackedHashCode(dst[j]) != GetTrackedHashCode(src[j]))
                                {
                                    hasChanges = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                HasChanges = hasChanges;
            }
        }
        /// <summary>
        /// Returns false at once when this model has any recorded validation error. Otherwise it
        /// recurses into child models and model collections among the tracked properties that apply
        /// to this type, and stops at the first invalid one; each child it visits also updates its
        /// own IsValid. It reads ValidationErrors but never runs DataAnnotations itself, since that
        /// list is filled by the IDataErrorInfo indexer.
        /// </summary>
        internal bool UpdateValidity()
        {
            if (ValidationErrors.Count > 0)
            {
                IsValid = false;
                return false;
            }
            bool isValid = true;
            for (int i = 0; i < _trackedProperties.Count; i++)
            {
                if (!_trackedProperties[i].OwnerType.IsAssignableFrom(GetType())) { continue; }
                object o = GetValue(_trackedProperties[i]);
                // Covariance lets a List or ObservableCollection of any model subclass match here.
                // A collection typed by a non-model element type, such as List<object>, does not
                // match even if it holds models.
                if (o is IEnumerable<EditableDataModel> oel)
                {
                    for (int ix = 0; ix < oel.Count(); ix++)
                    {
                        if (!oel.ElementAt(ix).UpdateValidity())
                        {
                            isValid = false;
                            break;
                        }
                    }
                }
                else if (o is EditableDataModel edm)
                {
                    if (!edm.UpdateValidity()) { isValid = false; break; }
                }
                if (!isValid) { break; }
            }
            IsValid = isValid;
            return isValid;
        }
        public void RevertChanges()
        {
            // Raised while tracking is still on and the edited values are still in place.
            ChangesReverting?.Invoke();
            // Tracking stays off while values are restored, so CheckDependencyPropertyChanges
            // skips its hooking. The loop below subscribes to restored collections and models
            // itself.
            _canTrack = false;
            for (int i = 0; i < _originalPropertyValues.Count; i++)
            {
                DependencyProperty originalTrackedProperty = _originalPropertyValues.ElementAt(i).Key;
                // A fresh copy of the baseline is applied, so the stored baseline stays untouched
                // and the model can be reverted again later.
                object originalValue = DeepCopyPropertyValue(_originalPropertyValues.ElementAt(i).Value);
                if (originalValue is INotifyCollectionChanged nccsender)
                {
                    // Notify Collection Changed event handler which sets proper subscriptions to EDM and raises change event
                    NotifyCollectionChangedEventHandler nccehandler = delegate (object sender, NotifyCollectionChangedEventArgs e)
                    {
                        if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace || e.Action == NotifyCollectionChangedAction.Reset)
                        {
                            for (int oi = 0; oi < e.OldItems?.Count; oi++)
                            {
                                if (e.OldItems[oi] is EditableDataModel edm)
                                {
                                    edm.ValidityChanged -= editableDataModel_ValidityChanged;
                                    edm.ModelPropertyChanged -= EditableDataModel_ModelPropertyChanged;
                                }
                            }
                        }
                        if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
                        {
                            for (int ni = 0; ni < e.NewItems?.Count; ni++)
                            {
                                if (e.NewItems[ni] is EditableDataModel edm)
                                {
                                    edm.ValidityChanged -= editableDataModel_ValidityChanged;
                                    edm.ModelPropertyChanged -= EditableDataModel_ModelPropertyChanged;
                                    edm.ValidityChanged += editableDataModel_ValidityChanged;
                                    edm.ModelPropertyChanged += EditableDataModel_ModelPropertyChanged;
                                }
                            }
                        }

                        CheckChanges();
                        UpdateValidity();
                        RaiseModelPropertyChanged(originalTrackedProperty, originalValue);
                    };

                    // Only collections whose runtime type is an IEnumerable of models get a
                    // collection handler here, and it replaces the handler stored for this
                    // property.
                    IEnumerable<EditableDataModel> editableDataModelCollection = originalValue as IEnumerable<EditableDataModel>;
                    if (!(editableDataModelCollection is null))
                    {
                        nccsender.CollectionChanged -= nccehandler;
                        nccsender.CollectionChanged += nccehandler;
                        _collectionChangedHandlers[originalTrackedProperty] = nccehandler;

                        for (int j = 0; j < editableDataModelCollection.Count(); j++)
                        {
                            editableDataModelCollection.ElementAt(j).ValidityChanged -= editableDataModel_ValidityChanged;
                            editableDataModelCollection.ElementAt(j).ModelPropertyChanged -= EditableDataModel_ModelPropertyChanged;
                            editableDataModelCollection.ElementAt(j).ValidityChanged += editableDataModel_ValidityChanged;
                            editableDataModelCollection.ElementAt(j).ModelPropertyChanged += EditableDataModel_ModelPropertyChanged;
                        }
                    }
                }
                // The restored model is a new copy with no subscriptions yet, so a plain += hooks
                // it exactly once.
                if (originalValue is EditableDataModel originalModel)
                {
                    originalModel.ValidityChanged += editableDataModel_ValidityChanged;
                    originalModel.ModelPropertyChanged += EditableDataModel_ModelPropertyChanged;
                }
                // Read-only tracked properties are written through their key.
                SetTrackedValue(originalTrackedProperty, originalValue);
            }
            // Derived classes can restore untracked state in OnRevertChanges. It runs before
            // validity is recomputed, before HasChanges is cleared and before tracking resumes.
            OnRevertChanges();
            UpdateValidity();
            HasChanges = false;
            _canTrack = true;
            ChangesReverted?.Invoke();
        }
        protected virtual void OnRevertChanges() { }
        // Sets a tracked property, through its key when it was registered read-only
        internal void SetTrackedValue(DependencyProperty trackedProperty, object value)
        {
            // Searches the keys of all read-only tracked properties one by one; a property without
            // a key is set directly.
            DependencyPropertyKey dependencyPropertyKey = _trackedPropertyKeys.FirstOrDefault(tpk => tpk.DependencyProperty == trackedProperty);
            if (dependencyPropertyKey is not null) { SetValue(dependencyPropertyKey, value); }
            else { SetValue(trackedProperty, value); }
        }
        /// <summary>
        /// Persisting is left to OnSaveChanges, which runs with tracking off between BeginInit and
        /// EndInit. Whatever values it leaves become the new baseline, and HasChanges ends false.
        /// </summary>
        public void SaveChanges()
        {
            ChangesSaving?.Invoke();
            BeginInit();
            OnSaveChanges();
            EndInit();
            ChangesSaved?.Invoke();
        }
        protected virtual void OnSaveChanges() { }
        private string ValidateProperty(string propertyName)
        {
            string ret = string.Empty;
            // Looks up a dependency property by this name on the runtime type. If none is found,
            // ValidationErrors is left as it is and string.Empty is returned, though validity is
            // still recomputed.
            DependencyPropertyDescriptor dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromName(propertyName, GetType(), GetType());
            if (dependencyPropertyDescriptor is not null)
            {
                List<ValidationResult> validationResults = new List<ValidationResult>(1);
                ValidationContext validationContext = new ValidationContext(this)
                { MemberName = propertyName };
                // DataAnnotations attributes on the CLR property with this name are checked
                // against the current dependency property value, and only the first error message
                // is kept.
                if (!Validator.TryValidateProperty(GetValue(dependencyPropertyDescriptor.DependencyProperty), validationContext, validationResults))
                {
                    ret = validationResults.First().ErrorMessage;
                    // An invalid property's entry is overwritten or added, and a valid property's
                    // entry is removed. ValidationErrors therefore reflects the last check of each
                    // property.
                    if (ValidationErrors.Contains(propertyName)) { ValidationErrors[propertyName] = ret; }
                    else { ValidationErrors.Add(propertyName, ret); }
                }
                else
                {
                    if (ValidationErrors.Contains(propertyName)) { ValidationErrors.Remove(propertyName); }
                }
            }
            // Runs after every check so that IsValid follows the error dictionary at once.
            UpdateValidity();
            return ret;
        }
        /// <summary>
        /// No object-level error is reported; errors exist only per property.
        /// </summary>
        string IDataErrorInfo.Error => null;
        /// <summary>
        /// Binding validation through IDataErrorInfo calls this indexer for each bound property,
        /// which is how ValidationErrors gets filled.
        /// </summary>
        string IDataErrorInfo.this[string propertyName] => ValidateProperty(propertyName);
        #endregion
        // Cloning
        #region Cloning
        object ICloneable.Clone() => DeepCopyPropertyValue(this);
        public static T Clone<T>(T editableDataModel, bool preserveChanges = false) where T : EditableDataModel
        {
            if (preserveChanges)
            {
                // The copy keeps the source's original values, so that its changes stay changes
                T clone = ((ICloneable)editableDataModel).Clone() as T;
                // The clone's baseline is replaced with deep copies of the source's baseline and
                // HasChanges is recomputed. An edited source thus gives an edited clone that
                // reverts to the same original values.
                clone._originalPropertyValues = editableDataModel._originalPropertyValues.ToDictionary(o => o.Key, o => editableDataModel.DeepCopyPropertyValue(o.Value));
                clone.CheckChanges();
                return clone;
            }
            // Without preserveChanges the copy is initialized again, which makes its current
            // values the baseline.
            return EditableDataModel.Initialize(((ICloneable)editableDataModel).Clone() as T);
        }
        /// <summary>
        /// Value types, enums and strings are returned as they are, and everything else is rebuilt
        /// recursively. Every reference type copied through Activator.CreateInstance needs a public
        /// parameterless constructor.
        /// </summary>
        internal object DeepCopyPropertyValue(object objSource)
        {
            if (objSource is null) { return null; }
            Type objType = objSource.GetType();
            // Return immediately for simple data types - strings are immutable and need no deep copies
            if (objType.IsValueType || objType.IsEnum || objType.Equals(typeof(string))) { return objSource; }
            object objClone = null;
            // Arrays are created with the source length and filled by index. Other lists are
            // created empty and filled with Add, so order and count match the source.
            if (objSource is IList objSourceList)
            {
                if (objType.IsArray)
                {
                    objClone = Activator.CreateInstance(objType, objSourceList.Count);
                    for (int i = 0; i < objSourceList.Count; i++)
                    {
                        ((IList)objClone)[i] = DeepCopyPropertyValue(objSourceList[i]);
                    }
                }
                else
                {
                    objClone = Activator.CreateInstance(objType);
                    for (int i = 0; i < objSourceList.Count; i++)
                    {
                        ((IList)objClone).Add(DeepCopyPropertyValue(objSourceList[i]));
                    }
                }
            }
            else
            {
                // Create a new object instance
                objClone = Activator.CreateInstance(objType);

                // Deep copy each non-indexed property
                foreach (var propertyInfo in objType.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).Where(p => !p.GetIndexParameters().Any()))
                {
                    // Only properties that have a setter are copied, whatever the setter's
                    // accessibility. Value-like values are assigned directly, others are
                    // deep-copied, and null stays null. Properties without a setter keep what the
                    // new instance's constructor gave them.
                    if (propertyInfo.PropertyType.IsValueType || propertyInfo.PropertyType.IsEnum || propertyInfo.PropertyType.Equals(typeof(string)))
                    {
                        // Do not copy value when setter is inaccessible
                        if (propertyInfo.CanWrite) { propertyInfo.SetValue(objClone, propertyInfo.GetValue(objSource, null), null); }
                    }
                    else
                    {
                        if (propertyInfo.CanWrite)
                        {
                            var sourcePropertyValue = propertyInfo.GetValue(objSource);
                            if (sourcePropertyValue == null) { propertyInfo.SetValue(objClone, null, null); }
                            else { propertyInfo.SetValue(objClone, DeepCopyPropertyValue(sourcePropertyValue), null); }
                        }
                    }
                }
            }
            // Initialize cloned editable data models before returning
            if (objSource is EditableDataModel)
            {
                // The copied properties were set while the clone's _canTrack was still false, so
                // no tracking ran during copying. EndInit then fills the constructor's empty
                // baseline from the copied values, and the clone starts with no changes.
                if (objClone is EditableDataModel edm)
                {
                    edm._canTrack = true;
                    edm.EndInit();
                }
            }
            return objClone;
        }
        #endregion
        // HashCode
        public int GetTrackedHashCode(bool ignoreLists = false) => GetTrackedHashCode(this, ignoreLists);
        private int GetTrackedHashCode(object obj, bool ignoreLists = false)
        {
            // Each step computes h = h * m + part in unchecked arithmetic, so an overflow wraps
            // instead of throwing. Example: a list [x, y] hashes to (seed * m + hash(x)) * m +
            // hash(y).
            unchecked
            {
                int hashCode = -555345678;
                // Models are hashed through their tracked properties, lists through their
                // elements, and anything else through its own GetHashCode. A reference type
                // without a value-based override therefore hashes by identity.
                if (obj is EditableDataModel edm)
                {
                    // Includes properties declared on the model's own type and on its bases, the
                    // same filter UpdateValidity uses.
                    List<DependencyProperty> trackedProperties = _trackedProperties.Where(dp => dp.OwnerType.IsAssignableFrom(edm.GetType())).ToList();
                    for (int i = 0; i < trackedProperties.Count; i++)
                    {
                        object propValue = edm.GetValue(trackedProperties[i]);
                        // A null tracked property is skipped entirely, so it adds no
                        // multiplication step.
                        if (propValue is not null) { hashCode = (hashCode * -1521134295) + GetTrackedHashCode(propValue, ignoreLists); }
                    }
                }
                else if (obj is IList list)
                {
                    if (!ignoreLists)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            // A null list element still adds a step with 0, so [null, x] and [x]
                            // hash differently.
                            hashCode = (hashCode * -1521134295) + (list[i] is null ? 0 : GetTrackedHashCode(list[i], ignoreLists));
                        }
                    }
                }
                else { hashCode = (hashCode * -1521134295) + obj.GetHashCode(); }
                return hashCode;
            }
        }
    }
}
