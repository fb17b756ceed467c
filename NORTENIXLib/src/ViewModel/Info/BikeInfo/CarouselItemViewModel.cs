using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using NORTENIX.View;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.Info.BikeInfo
{
    /// <summary>
    /// One page of the bike info carousel.
    /// </summary>
    public class CarouselItemViewModel
    {
        private IViewService ViewService { get; }

        /// <param name="progressValue">How far through the pages this one is, 0 to 1.</param>
        /// <param name="isCloseVisible">Whether the page offers to close the carousel.</param>
        public CarouselItemViewModel(string title, string descriptionText, ImageSource image, double progressValue, bool isCloseVisible, IViewService viewService)
        {
            Title = title;
            DescriptionText = descriptionText;
            Image = image;
            ProgressValue = progressValue;
            IsCloseVisible = isCloseVisible;
            ViewService = viewService;
        }

        public string Title { get; }

        public string DescriptionText { get; }

        public ImageSource Image { get; }

        public bool IsImageVisble => Image != null;

        public double ProgressValue { get; }

        public bool IsCloseVisible { get; }

        /// <summary>
        /// The carousel page moves only by route.
        /// </summary>
        public ICommand OnCloseRequest => new Command(async () => await Close());

        private async Task Close()
        {
            try
            {
                await ViewService.ShowPage("//MapPage");
            }
            catch (Exception e)
            {
                Log.ForContext<CarouselItemViewModel>().Error("Closing bike info failed. {Exception}", e);
            }
        }
    }
}
