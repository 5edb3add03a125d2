using Calvivan.Wpf.Core.DataModels.Extensions;
using System.Windows;

namespace Calvivan.Wpf.Core.Example
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Initialize records these values as the original ones that changes are tracked against.
            Contact contact = new Contact { Name = "Ann Lee", Email = "ann@example.org", Kind = ContactKind.Business }.Initialize();
            new MainWindow(contact).Show();
        }
    }
}
