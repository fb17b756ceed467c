/*
 * Declares the wheel kinds a bike may have: Two or Trike.
 */
namespace NORTENIX.Model.Bike
{
    public enum WheelType
    {
        Two,
        Trike,
    }
}
