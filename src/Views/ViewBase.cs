/*
 * An empty subclass of ControlBase that adds no members.
 */
using Calvivan.Wpf.Core.Controls;

namespace Calvivan.Wpf.Core.Views
{
    public class ViewBase : ControlBase
    {

    }
}
