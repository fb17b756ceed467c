/*
 * Declares the kinds of bike the model tells apart: Cargo and City.
 */
namespace NORTENIX.Model.Bike
{
    public enum TypeOfBike
    {
        Cargo,
        City,
    }
}
