/*
 * Hosts a set of named views and shows one at a time. Views placed as XAML content go into Views.
 * Whenever ActiveViewName changes or the template is applied, NavigateTo picks the view whose Name
 * matches, stores it in the read-only ActiveView and puts it in the template's content presenter.
 * Navigation before the template exists still updates ActiveView, and the view appears once
 * OnApplyTemplate runs.
 */
using Calvivan.Wpf.Core.Views;
using Calvivan.Wpf.Core.Visual;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ViewBase = Calvivan.Wpf.Core.Views.ViewBase;

namespace Calvivan.Wpf.Core.Controls
{
    [ContentProperty(nameof(Views))]
    public class ViewHost_OLD : ControlBase
    {
		#region Constructors
		public ViewHost_OLD()
		{
			// Each host gets its own collection before the layout loads, instead of the single
			// default instance held in the property metadata, which every host would otherwise
			// share.
			Views = new ObservableCollection<ViewBase>();
			((IComponent)this).InitializeComponent("/Controls/ViewHost_OLD.xaml");
		}
		#endregion Constructors

		#region Event Handlers
		/// <summary>
		/// Runs only when the value actually changes, and navigates to the new name.
		/// </summary>
		private static void ActiveViewNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ViewHost_OLD viewHost) viewHost.NavigateTo(viewHost.ActiveViewName);
        }
		#endregion Event Handlers

		#region Properties
		/// <summary>
		/// Stays null until OnApplyTemplate finds the template part.
		/// </summary>
		private ContentPresenter _contentPresenter = null;

        public IList Views
        {
            get => (IList)GetValue(ViewsProperty);
            set => SetValue(ViewsProperty, value);
        }

		public string ActiveViewName
		{
			get => (string)GetValue(ActiveViewNameProperty);
			set => SetValue(ActiveViewNameProperty, value);
		}

		public ViewBase ActiveView
        {
            get => (ViewBase)GetValue(ActiveViewProperty);
            private set => SetValue(ActiveViewPropertyKey, value);
		}
		#endregion Properties

		#region Fields
		public static readonly DependencyProperty ViewsProperty =
			DependencyProperty.Register(nameof(Views), typeof(ObservableCollection<ViewBase>), typeof(ViewHost_OLD), new PropertyMetadata(new ObservableCollection<ViewBase>()));

		public static readonly DependencyProperty ActiveViewNameProperty =
			DependencyProperty.Register(nameof(ActiveViewName), typeof(string), typeof(ViewHost_OLD), new PropertyMetadata(new PropertyChangedCallback(ActiveViewNamePropertyChanged)));

		/// <summary>
		/// ActiveView can be set only through this key, which the private setter uses from
		/// NavigateTo.
		/// </summary>
		public static readonly DependencyPropertyKey ActiveViewPropertyKey =
			DependencyProperty.RegisterReadOnly(nameof(ActiveView), typeof(ViewBase), typeof(ViewHost_OLD), null);

		public static readonly DependencyProperty ActiveViewProperty =
			ActiveViewPropertyKey.DependencyProperty;				
		#endregion Fields

		#region Functions
		public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain a ContentPresenter named contentPresenter. Without it the
            // field stays null, and ActiveView is tracked but never displayed.
            _contentPresenter = GetTemplateChild(@"contentPresenter") as ContentPresenter;
            // Shows a view whose name was set before the template existed.
            NavigateTo(ActiveViewName);
        }

		private void NavigateTo(string viewName)
        {
            // The first view with a matching Name wins; e.g. with views "Home" and "Settings" and
            // ActiveViewName "Settings", the second is shown. No match sets ActiveView to null and
            // empties the presenter.
            ActiveView = Views.Cast<ViewBase>().FirstOrDefault(v => v.Name == viewName);
            if (_contentPresenter != null) _contentPresenter.Content = ActiveView;
        }
        #endregion Functions
    }
}
