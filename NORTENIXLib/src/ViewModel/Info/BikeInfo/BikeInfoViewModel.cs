/*
 * Turns the fixed Pages table into one carousel item per entry, in order. Each item gets its image
 * from the given factory, its progress fraction and whether it is the last page. Only the last
 * item shows the close button. The view service is handed to every item, whose close routes back
 * to the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORTENIX.View;
using Xamarin.Forms;

namespace NORTENIX.ViewModel.Info.BikeInfo
{
    /// <summary>
    /// A few pages on how to rent and return a bike, shown one after the other.
    /// </summary>
    public class BikeInfoViewModel
    {
        /// <summary>
        /// Title, image name and text of each page.
        /// </summary>
        private static readonly (string Title, string Image, string Text)[] Pages =
        {
            ("Rad finden", "bike_info_01_map.png",
                "Die Karte zeigt die Stationen. Grün: dort stehen Räder bereit, Rot: dort ist gerade kein Rad frei, Hellblau: dort steht ein Rad, das Sie reserviert oder gemietet haben. Tippen Sie auf eine Station, um ihre Räder zu sehen."),
            ("Rad reservieren", "bike_info_02_reserve.png",
                "Wählen Sie an der Station ein Rad aus und reservieren Sie es. Die Reservierung ist kostenlos und gilt 15 Minuten; in dieser Zeit hält die Station das Rad für Sie bereit."),
            ("Rad mieten und öffnen", "bike_info_03_open.png",
                "Am Rad suchen Sie das Schloss. Die App verbindet sich per Bluetooth mit ihm, danach mieten Sie das Rad und das Schloss öffnet sich. Manche Schlösser öffnet der Server für Sie, bei Rädern mit Zahlenschloss zeigt die App den Code."),
            ("Unterwegs parken", "bike_info_04_pause.png",
                "Für eine Pause schließen Sie das Schloss einfach. Die Miete läuft weiter, und mit der App öffnen Sie das Schloss wieder."),
            ("Rad zurückgeben", "bike_info_05_return.png",
                "Stellen Sie das Rad an einer Station ab, schließen Sie das Schloss und geben Sie das Rad in der App zurück. Die App sendet dabei Ihren Standort, damit die Rückgabe der Station zugeordnet werden kann."),
        };

        /// <param name="imageSourceFactory">Gives the image of a name.</param>
        /// <param name="viewService">Goes back to the map on close.</param>
        public BikeInfoViewModel(Func<string, ImageSource> imageSourceFactory, IViewService viewService)
        {
            // The factory is called for every page during construction, so a null one must be
            // rejected before the Select runs.
            if (imageSourceFactory == null)
                throw new ArgumentException("Can not instantiate bike info view model- object. No image source factory available.");
            // Items only store the view service; checking here fails at construction instead of
            // when close is tapped.
            if (viewService == null)
                throw new ArgumentException("Can not instantiate bike info view model- object. No view available.");

            // The 1.0 forces floating division: with five pages the progress runs 0.2, 0.4 … 1.0,
            // where integer division would give 0 for every page but the last. ToList runs the
            // factory once per page here rather than on each enumeration.
            CarouselItems = Pages.Select((page, index) => new CarouselItemViewModel(
                page.Title,
                page.Text,
                imageSourceFactory(page.Image),
                (index + 1.0) / Pages.Length,
                index == Pages.Length - 1,
                viewService)).ToList();
        }

        /// <summary>
        /// Built once in the constructor; the same item objects are returned on every read.
        /// </summary>
        public IList<CarouselItemViewModel> CarouselItems { get; }
    }
}
