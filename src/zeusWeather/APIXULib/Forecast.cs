/*
 * Wraps the list of per-day forecasts that the widget and day chart read.
 */
using System.Collections.Generic;

namespace APIXULib
{
    public class Forecast
    {
        public List<Forecastday> forecastday { get; set; }
    }
}
