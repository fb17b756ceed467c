using System;
using NORTENIX.Model.Bike;
using NORTENIX.MultilingualResources;

namespace NORTENIX.ViewModel.Bikes.Bike
{
    /// <summary>
    /// The tariff as a classic bike's cell shows it: a text and a value, empty where the tariff has none.
    /// </summary>
    public class TariffDescriptionViewModel
    {
        public TariffDescriptionViewModel(TariffDescription tariff)
        {
            if (tariff == null)
            {
                return;
            }
            Header = tariff.Name;
            FeeEuroPerHour = Euro(tariff.FeeEuroPerHour);
            FreeTimePerSession = tariff.FreeTimePerSession > TimeSpan.Zero ? $"{tariff.FreeTimePerSession.TotalMinutes:0} Min." : string.Empty;
            MaxFeeEuroPerDay = Euro(tariff.MaxFeeEuroPerDay);
            AboEuroPerMonth = Euro(tariff.AboEuroPerMonth);
            OperatorAgb = "Es gelten die <u>AGB</u> des Betreibers.";
        }

        private static string Euro(double value) => double.IsNaN(value) ? string.Empty : $"{value:0.00} €";

        public string Header { get; }
        public string FeeEuroPerHour { get; }
        public string FreeTimePerSession { get; }
        public string MaxFeeEuroPerDay { get; }
        public string AboEuroPerMonth { get; }
        public string OperatorAgb { get; }
    }

    /// <summary>
    /// The tariff as the cell of a bike with an electronic lock shows it: entries of a text and a
    /// value.
    /// </summary>
    public class LockItTariffDescriptionViewModel : TariffDescriptionViewModel
    {
        public LockItTariffDescriptionViewModel(TariffDescription tariff) : base(tariff)
        {
            TarifEntry1 = new TariffElementViewModel(AppResources.MessageBikesManagementTariffDescriptionFreeTimePerSession, FreeTimePerSession);
            TarifEntry2 = new TariffElementViewModel(AppResources.MessageBikesManagementTariffDescriptionFeeEuroPerHour, FeeEuroPerHour);
            TarifEntry3 = new TariffElementViewModel(AppResources.MessageBikesManagementTariffDescriptionMaxFeeEuroPerDay, MaxFeeEuroPerDay);
            TarifEntry4 = new TariffElementViewModel(AppResources.MessageBikesManagementTariffDescriptionAboEuroPerMonth, AboEuroPerMonth);
        }

        public TariffElementViewModel TarifEntry1 { get; }
        public TariffElementViewModel TarifEntry2 { get; }
        public TariffElementViewModel TarifEntry3 { get; }
        public TariffElementViewModel TarifEntry4 { get; }
    }

    public class TariffElementViewModel
    {
        /// <summary>
        /// An entry without a value shows nothing.
        /// </summary>
        public TariffElementViewModel(string description, string value)
        {
            Description = string.IsNullOrEmpty(value) ? string.Empty : description;
            Value = value;
        }

        public string Description { get; }
        public string Value { get; }
    }
}
