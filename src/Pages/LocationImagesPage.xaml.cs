/*
 * A MAUI page that takes its view model through the constructor and re-exposes two of its commands
 * as properties.
 */
using TelviRia.ViewModels;
using Microsoft.Maui.Controls;
using System.Windows.Input;

namespace TelviRia.Pages
{
    public partial class LocationImagesPage : ContentPage
    {
        /// <summary>
        /// The cast runs on every access, so it tracks later BindingContext changes.
        /// </summary>
        private LocationImagesPageViewModel ViewModel => (LocationImagesPageViewModel)BindingContext;
        
        /// <summary>
        /// Forwards the view model's command each time it is read.
        /// </summary>
        public ICommand EditImageCommentsCommand => ViewModel.EditImageCommentsCommand;
        public ICommand DeleteImageCommand => ViewModel.DeleteImageCommand;

        public LocationImagesPage(LocationImagesPageViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }
    }
}
