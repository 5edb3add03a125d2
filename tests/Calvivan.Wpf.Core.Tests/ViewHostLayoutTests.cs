using Calvivan.Wpf.Core.Commands;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using Xunit;

namespace Calvivan.Wpf.Core.Tests
{
    public class ViewHostLayoutTests
    {
        // ViewHost_OLD loads "/Controls/ViewHost_OLD.xaml" from its own assembly and looks up the
        // template part "contentPresenter"; WPF cannot load it here, so the compiled BAML is read.
        [Fact]
        public void LibraryCarriesViewHostLayout_RootedInTheControl_WithTheContentPresenterPart()
        {
            var assembly = typeof(DelegateCommand).Assembly;
            using var reader = new ResourceReader(assembly.GetManifestResourceStream("Calvivan.Wpf.Core.g.resources"));
            var baml = reader.Cast<DictionaryEntry>().Single(e => (string)e.Key == "controls/viewhost_old.baml").Value as Stream;
            using var bytes = new MemoryStream();
            baml.CopyTo(bytes);
            string text = Encoding.UTF8.GetString(bytes.ToArray());

            Assert.Contains("Calvivan.Wpf.Core.Controls.ViewHost_OLD", text);
            Assert.Contains("contentPresenter", text);
        }
    }
}
