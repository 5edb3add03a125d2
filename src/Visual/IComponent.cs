/*
 * An element that loads its own XAML layout, from a URI or from a slash-prefixed path inside the
 * element's assembly.
 */
using System;

namespace Calvivan.Wpf.Core.Visual
{
    public interface IComponent
    {
        void InitializeComponent(Uri xamlPath);
        void InitializeComponent(string relativeXamlPath);
    }
}
