using NORTENIX.ViewModel.Bikes.Bike;
using Xamarin.Forms;

namespace NORTENIX.View.Bike
{
    /// <summary>
    /// Bikes with an electronic lock get the cell with the lock button, classic bikes the
    /// plain one.
    /// </summary>
    public class BikeViewCellTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate m_oLockItBike = new DataTemplate(typeof(ILockItBike));
        private readonly DataTemplate m_oBCBike = new DataTemplate(typeof(BCBike));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            => item is LockItBikeViewModel ? m_oLockItBike : m_oBCBike;
    }
}
