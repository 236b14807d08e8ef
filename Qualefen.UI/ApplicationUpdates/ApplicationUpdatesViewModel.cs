using Qualefen.Infrastructure.ApplicationUpdates;
using System.Windows;

namespace Qualefen.UI.ApplicationUpdates
{
    /// <summary>
    /// The model of the updates window of one application.
    /// </summary>
    public class ApplicationUpdatesViewModel : UpdatesViewModel
    {
        public ApplicationUpdatesViewModel(ApplicationUpdatesService service, Window owner)
            : base(service.Title, owner)
        {
            Initialize(new[] { new ApplicationUpdatesServiceViewModel(service) });
        }
    }
}
