/*
 * A XAML resource dictionary whose constructor loads its compiled resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuabevanBike : ResourceDictionary
    {
        public QuabevanBike()
        {
            InitializeComponent();
        }
    }
}
