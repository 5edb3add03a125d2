/*
 * Loads XAML markup into a FrameworkElement subclass. The protected helpers call the explicit
 * IComponent methods, which in turn call Application.LoadComponent.
 */
using System;
using System.Windows;

namespace Calvivan.Wpf.Core.Visual
{
    public abstract class Component : FrameworkElement, IComponent
    {
        /// <summary>
        /// For example, "/Views/Main.xaml" in assembly App becomes
        /// "/App;component/Views/Main.xaml", so the path must start with a slash.
        /// </summary>
        void IComponent.InitializeComponent(string relativeXamlPath) => Application.LoadComponent(this, new Uri($"/{GetType().Assembly.GetName().Name};component{relativeXamlPath}", UriKind.Relative));
        void IComponent.InitializeComponent(Uri xamlPath) => Application.LoadComponent(this, xamlPath);

        protected void InitializeComponent(string relativeXamlPath) => ((IComponent)this).InitializeComponent(relativeXamlPath);
        protected void InitializeComponent(Uri xamlPath) => ((IComponent)this).InitializeComponent(xamlPath);
    }
}
