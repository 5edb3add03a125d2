/*
 * Base for content controls that load their own XAML layout at most once, either from a given URI
 * or from a path inside the derived type's assembly. The protected helpers call the explicit
 * interface methods, so both routes share one loaded flag.
 */
using Calvivan.Wpf.Core.Visual;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Calvivan.Wpf.Core.Controls
{
    public abstract class ContentControlBase : ContentControl, IComponent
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
        /// The path is appended after ";component", so it must start with a slash: in assembly
        /// "MyLib", "/Controls/Editor.xaml" becomes "/MyLib;component/Controls/Editor.xaml".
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
