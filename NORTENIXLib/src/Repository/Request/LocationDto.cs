/*
 * Holds a position whose values can be set only through the nested Builder, so a built instance
 * cannot be changed from outside.
 */
using System;

namespace NORTENIX.Repository.Request
{
    /// <summary>
    /// The phone's position sent with a return.
    /// </summary>
    public class LocationDto
    {
        /// <summary>
        /// Private, so Build is the only way to create one. The private setters stay writable for
        /// its object initializer.
        /// </summary>
        private LocationDto() { }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double Accuracy { get; private set; }
        public TimeSpan Age { get; private set; }

        public class Builder
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public double Accuracy { get; set; }
            public TimeSpan Age { get; set; }

            public LocationDto Build() => new LocationDto { Latitude = Latitude, Longitude = Longitude, Accuracy = Accuracy, Age = Age };
        }
    }
}
