/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from its compiled XAML.
 */
using System.Diagnostics.Contracts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORTENIX.View.Bike
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ILockItBike : ViewCell
	{
        public ILockItBike()
        {
            // Without this call, the cell has no XAML content.
            InitializeComponent();
        }
    }
}
