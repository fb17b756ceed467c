/*
 * A ViewCell whose content is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.View.Bike {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BCBike: ViewCell {

        public BCBike() {
            // Builds the XAML-declared content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
