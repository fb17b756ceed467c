/*
 * Declares a geographic point with a validity flag.
 */
namespace NORTENIX.Model.Land
{
    public interface IPosition
    {
        double Latitude { get; }
        double Longitude { get; }
        bool IsValid { get; }
    }
}
