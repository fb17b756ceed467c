/*
 * Maps the backend's response objects onto model types. A null response or list gives empty
 * results. Version, wheel, type or URI text that won't parse becomes a neutral value. Each bike's
 * lock text picks which bike info class is built, with its reservation or booking state taken from
 * GetState. Lock states are turned into text and back, and survey answers into the mini survey
 * model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORTENIX.Model.Bike;
using NORTENIX.Model.Land;
using NORTENIX.Model.MiniSurvey;
using NORTENIX.Model.Operator;
using NORTENIX.Model.State;
using NORTENIX.Model.Station;
using NORTENIX.Repository.Response;

namespace NORTENIX.Model.Connector
{
    /// <summary>
    /// Turns the backend's answers into the model.
    /// </summary>
    public static class TextToTypeHelper
    {
        /// <summary>
        /// Missing or unparseable text gives 0.0; for example "3.0.1" parses to 3.0.1, while null
        /// or "abc" gives 0.0.
        /// </summary>
        public static Version GetCopriVersion(this ResponseBase response) => Version.TryParse(response?.CopriVersion, out var version) ? version : new Version(0, 0);

        /// <summary>
        /// A station without an operator still gets an OperatorData, with null fields.
        /// </summary>
        public static StationDictionary GetStations(this StationsAllResponse response) => new StationDictionary(
            response.GetCopriVersion(),
            (response?.Stations ?? new StationDto[0]).Select(x => new Station.Station(
                x.Station,
                x.Groups,
                PositionFactory.Create(x.Latitude, x.Longitude),
                x.Name,
                new OperatorData(x.Operator?.Name, x.Operator?.Mail, x.Operator?.Phone, x.Operator?.Hours))));

        /// <summary>
        /// The free bikes and the rider's own, the rider's winning where both hold a bike.
        /// </summary>
        public static BikeCollection GetBikes(this StationsAllResponse response)
            => GetBikes((response?.Bikes ?? new BikeDto[0]).Concat(response?.BikesOccupied ?? new BikeDto[0]));

        /// <summary>
        /// Later entries replace earlier ones with the same bike id, which is how occupied bikes,
        /// listed after the free ones, win. For example, bike "B1" that is both free and booked
        /// ends up as the booked entry. A null sequence gives an empty collection.
        /// </summary>
        public static BikeCollection GetBikes(IEnumerable<BikeDto> bikes)
        {
            var result = new Dictionary<string, Bike.BC.BikeInfo>();
            foreach (var bike in bikes ?? new BikeDto[0])
            {
                // Indexer assignment rather than Add, so a duplicate id replaces the earlier entry
                // instead of throwing.
                result[bike.Bike] = bike.GetBikeInfo();
            }
            return new BikeCollection(result);
        }

        /// <summary>
        /// A null response or null resource list gives a ResourceUrls whose five paths are all
        /// null.
        /// </summary>
        public static IResourceUrls GetResourceUrls(this StationsAllResponse response) => new ResourceUrls(
            response?.ResourceUrls?.Fees,
            response?.ResourceUrls?.Bikes,
            response?.ResourceUrls?.Agb,
            response?.ResourceUrls?.Privacy,
            response?.ResourceUrls?.Impress);

        public static IStateInfo GetState(this BikeDto bike)
        {
            // Only the exact lower-case texts "reserved" and "booked" select a state; anything
            // else, null included, gives the default StateInfo. A missing since-time falls back to
            // the current time.
            switch (bike.State)
            {
                case "reserved":
                    // The reserved state also gets the clock as a function, so the current time is
                    // read when StateInfo calls it, not fixed here.
                    return new StateInfo(() => DateTime.Now, bike.Since ?? DateTime.Now, bike.Mail, bike.Code);
                case "booked":
                    return new StateInfo(bike.Since ?? DateTime.Now, bike.Mail, bike.Code);
                default:
                    return new StateInfo();
            }
        }

        public static Bike.BC.BikeInfo GetBikeInfo(this BikeDto bike)
        {
            // Enum.TryParse is case-sensitive here and also accepts numeric text. Text matching no
            // member, or null, leaves the value null instead of a default member.
            WheelType? wheels = Enum.TryParse(bike.Wheels, out WheelType wheelType) ? wheelType : (WheelType?)null;
            TypeOfBike? type = Enum.TryParse(bike.Type, out TypeOfBike typeOfBike) ? typeOfBike : (TypeOfBike?)null;
            // A missing amount becomes NaN rather than 0. Missing free minutes become zero; for
            // example, FreeMinutes 30 gives a 30-minute span.
            var tariff = bike.Tariff == null ? null : new TariffDescription
            {
                Name = bike.Tariff.Name,
                FeeEuroPerHour = bike.Tariff.EurPerHour ?? double.NaN,
                AboEuroPerMonth = bike.Tariff.AboEurPerMonth ?? double.NaN,
                FreeTimePerSession = TimeSpan.FromMinutes(bike.Tariff.FreeMinutes ?? 0),
                MaxFeeEuroPerDay = bike.Tariff.MaxEurPerDay ?? double.NaN,
            };
            // Only an absolute URI is kept; relative or malformed text, or null, gives null.
            Uri operatorUri = Uri.TryCreate(bike.OperatorUri, UriKind.Absolute, out var uri) ? uri : null;

            // "Bluetooth" and "Copri", spelled exactly so, pick their lock classes. Any other
            // text, null included, gives a plain bike with LockModel.BC.
            switch (bike.Lock)
            {
                case "Bluetooth":
                    // The phone has not connected the lock yet, whatever the backend last heard.
                    return new Bike.BluetoothLock.BikeInfo(bike.Bike, bike.Station, bike.GetState(),
                        new Bike.BluetoothLock.LockInfo(bike.LockId, bike.Guid, Bike.BluetoothLock.LockingState.Disconnected, bike.Battery ?? double.NaN),
                        bike.Groups, wheels, type, bike.Description, tariff, operatorUri);
                case "Copri":
                    // Copri locks take the lock state the backend reports, unlike the Bluetooth
                    // case above.
                    return new Bike.CopriLock.BikeInfo(bike.Bike, bike.Station, bike.GetState(), bike.GetCopriLockState(),
                        bike.Groups, wheels, type, bike.Description, tariff, operatorUri);
                default:
                    return new Bike.BC.BikeInfo(bike.Bike, LockModel.BC, bike.Station, bike.GetState(),
                        bike.Groups, wheels, type, bike.Description, tariff, operatorUri);
            }
        }

        public static Bikes.Bike.CopriLock.LockingState GetCopriLockState(this BikeDto bike)
        {
            switch (bike.LockState)
            {
                case "open":
                    return Bikes.Bike.CopriLock.LockingState.Open;
                case "closed":
                    return Bikes.Bike.CopriLock.LockingState.Closed;
                default:
                    return Bikes.Bike.CopriLock.LockingState.Unknown;
            }
        }

        /// <summary>
        /// Every state other than Open and Closed, Disconnected included, becomes "unknown".
        /// </summary>
        public static string GetLockStateText(this Bike.BluetoothLock.LockingState state)
        {
            switch (state)
            {
                case Bike.BluetoothLock.LockingState.Open:
                    return "open";
                case Bike.BluetoothLock.LockingState.Closed:
                    return "closed";
                default:
                    return "unknown";
            }
        }

        public static MiniSurveyModel GetMiniSurvey(this MiniSurveyDto survey)
        {
            // A null survey gives a model with null texts and no questions.
            var result = new MiniSurveyModel { Id = survey?.Survey, Title = survey?.Title, Subtitle = survey?.Subtitle, Footer = survey?.Footer };
            foreach (var question in survey?.Questions ?? new QuestionDto[0])
            {
                // Only type "text" becomes free text; every other type, null included, becomes a
                // single choice.
                var model = new QuestionModel
                {
                    Question = question.Question,
                    Type = question.Type == "text" ? QuestionModel.QuestionType.FreeText : QuestionModel.QuestionType.CheckOne,
                };
                foreach (var answer in question.Answers ?? new AnswerDto[0])
                {
                    // Answer and question keys are set through the indexer, so a repeated key
                    // keeps the last text instead of throwing.
                    model.PossibleAnswers[answer.Key] = answer.Text;
                }
                result.Questions[question.Key] = model;
            }
            return result;
        }
    }
}
