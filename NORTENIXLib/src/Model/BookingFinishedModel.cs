/*
 * Carries a CO2 saving text and a mini survey that starts non-null.
 */
using NORTENIX.Model.MiniSurvey;
namespace NORTENIX.Model
{
    public class BookingFinishedModel
    {
        public string Co2Saving { get; set; }
        public MiniSurveyModel MiniSurvey { get; set; } = new MiniSurveyModel();
    }
}
