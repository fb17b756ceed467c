using System;

namespace NORTENIX.Model.Bike
{
    /// <summary>
    /// The tariff a bike is rented under.
    /// </summary>
    public class TariffDescription
    {
        public string Name { get; set; }
        public double FeeEuroPerHour { get; set; } = double.NaN;
        public double AboEuroPerMonth { get; set; } = double.NaN;
        public TimeSpan FreeTimePerSession { get; set; }
        public double MaxFeeEuroPerDay { get; set; } = double.NaN;
    }
}
