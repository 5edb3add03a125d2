/*
 * Works like ContentControlBase for plain templated controls: the layout XAML loads at most once,
 * from a URI or from a slash-prefixed path, guarded by one shared flag.
 */
using Calvivan.Wpf.Core.Visual;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Calvivan.Wpf.Core.Controls
{
    public abstract class ControlBase : Control, IComponent
    {
        private bool _contentLoaded;

        /// <summary>
        ///   Load a XAML of the derived class.
        /// </summary>
        /// <param name="xamlPath">e.g. ('/Controls/NumberEditor.xaml', UriKind.Relative)</param>
        void IComponent.InitializeComponent(Uri xamlPath)
        {
            if (_contentLoaded) return;
            Application.LoadComponent(this, xamlPath);
            _contentLoaded = true;
        }

        /// <summary>
        /// The assembly comes from GetType(), so a subclass in another assembly resolves the path
        /// inside its own assembly, not this one.
        /// </summary>
        void IComponent.InitializeComponent(string relativeXamlPath)
        {
            if (_contentLoaded) return;
            Application.LoadComponent(this, new Uri("/" + this.GetType().Assembly.GetName().Name + ";component" + relativeXamlPath, UriKind.Relative));
            _contentLoaded = true;
        }

        protected void InitializeComponent(Uri xamlPath) => ((IComponent)this).InitializeComponent(xamlPath);

        protected void InitializeComponent(string relativeXamlPath) => ((IComponent)this).InitializeComponent(relativeXamlPath);
    }
}
