/*
 * Gathers weather data for one coordinate pair from six concurrent OpenWeatherService requests and
 * merges them into one WeatherModel, which it returns as JSON. The ten-day GetWeatherDataByLatLong
 * model is the base. Current conditions, UV values and three-hourly entries from the other
 * requests move each matching base value halfway toward the other source. A merge runs only when
 * both of its inputs arrived and pass their status check, so a failed secondary source leaves the
 * base numbers unchanged. The call blocks until every request completes, and GetWeather calls it
 * from its background method.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using APIXULib;
using Firebase.Analytics;
using Newtonsoft.Json;
using zeusWeather.Openweathe;


namespace zeusWeather
{
    public class WeatherDataService
    {


        /// <summary>
        /// The six requests start before any is awaited, so they run concurrently. If one of them
        /// faults, WaitAll throws an AggregateException and no string is returned.
        /// </summary>
        public static string GetWeatherDatafromAllSourcesInString(string latitude, string longitude, string androidLanguage, Context context)
        {
            var taskList = new List<Task>();


            var weatherOpenService = new OpenWeatherService(context);
            var weatherFiveDayTask = weatherOpenService.GetWeatherDataByLatLongFive(latitude, longitude, androidLanguage);
            taskList.Add(weatherFiveDayTask);

            var weatherOpenServiceCurrent = weatherOpenService.GetWeatherDataByLatLongCurrent(latitude, longitude, androidLanguage);
            taskList.Add(weatherOpenServiceCurrent);

            var weatherOpenServiceUvlist = weatherOpenService.GetWeatherDataByLatLongUvList(latitude, longitude, androidLanguage);
            taskList.Add(weatherOpenServiceUvlist);

            var weatherOpenServiceUv = weatherOpenService.GetWeatherDataByLatLongUv(latitude, longitude, androidLanguage);
            taskList.Add(weatherOpenServiceUv);

            var weatherOpenServiceAirQuality = weatherOpenService.GetAirQuality(latitude, longitude, androidLanguage);
            taskList.Add(weatherOpenServiceAirQuality);

            var weatherTask = weatherOpenService.GetWeatherDataByLatLong(latitude, longitude, Days.Ten, androidLanguage);
            taskList.Add(weatherTask);


            Task.WaitAll(taskList.ToArray());

            // Air-quality data is attached as a whole object, and only when its status is "ok".
            if(weatherTask.Result != null  && weatherOpenServiceAirQuality.Result !=null && weatherOpenServiceAirQuality.Result.status == "ok")
            {
                weatherTask.Result.AirQuality = weatherOpenServiceAirQuality.Result;
            }

            // A cod of 500 marks a failed reply, and such a reply is skipped.
            if (weatherTask.Result != null && weatherOpenServiceCurrent.Result != null && weatherOpenServiceCurrent.Result.cod != 500)
            {
                MappingCurrentWeatherResult(weatherOpenServiceCurrent.Result, weatherTask.Result);
            }
            
            // The UV merge needs a non-empty forecast list as well as the single UV value.
            if (weatherTask.Result != null && weatherOpenServiceUvlist.Result != null && weatherOpenServiceUvlist.Result.Count > 0 && weatherOpenServiceUv.Result != null)
            {
                MappingUvWeatherForcastResult(weatherOpenServiceUvlist.Result, weatherOpenServiceUv.Result, weatherTask.Result);
            }

            if (weatherTask.Result != null && weatherFiveDayTask.Result != null && weatherFiveDayTask.Result.cod != 500)
            {
                MappingResult(weatherFiveDayTask.Result, weatherTask.Result);
            }

            

            // If the base model is null, SerializeObject produces the text "null", so callers
            // still receive a non-null string.
            return JsonConvert.SerializeObject(weatherTask.Result);
        }

       

        /// <summary>
        /// Moves each current value halfway toward the other source. For example, a base of 20°C
        /// against 18 becomes 19. The temperature and humidity steps are skipped when main is
        /// missing; wind is always blended.
        /// </summary>
        private static void MappingCurrentWeatherResult(CurrentWeather weatherCurrentModel, WeatherModel auxWeatherModel)
        {
            var tempCb = weatherCurrentModel.main != null && auxWeatherModel.current.temp_c > weatherCurrentModel.main.temp;
            double tempC;
            if (weatherCurrentModel.main != null)
            {
                tempC = Math.Abs(auxWeatherModel.current.temp_c - weatherCurrentModel.main.temp);
                tempC = tempC / 2;

                if (tempCb)
                {
                    auxWeatherModel.current.temp_c -= tempC;
                }
                else
                {
                    auxWeatherModel.current.temp_c += tempC;
                }
            }

            // The other source's wind is multiplied by 3.6 before comparing, which converts m/s to
            // km/h. A base of 10 against 5 m/s, which is 18 km/h, becomes 14.
            var windCb = auxWeatherModel.current.wind_kph > weatherCurrentModel.wind.speed * 3.6;
            double windSpeed;
            windSpeed = Math.Abs(auxWeatherModel.current.wind_kph - weatherCurrentModel.wind.speed * 3.6);
            windSpeed = windSpeed / 2;

            if (windCb)
            {
                auxWeatherModel.current.wind_kph -= windSpeed;
            }
            else
            {
                auxWeatherModel.current.wind_kph += windSpeed;
            }

            var humidityB = weatherCurrentModel.main != null && auxWeatherModel.current.humidity > weatherCurrentModel.main.humidity;
            int humidity;
            if (weatherCurrentModel.main != null)
            {
                humidity = Math.Abs(auxWeatherModel.current.humidity - weatherCurrentModel.main.humidity);
                // This is integer halving, so base 70 against 65 moves by 2 to 68, and a gap of 1
                // changes nothing.
                humidity = humidity / 2;

                if (humidityB)
                {
                    auxWeatherModel.current.humidity -= humidity;
                }
                else
                {
                    auxWeatherModel.current.humidity += humidity;
                }
            }
        }

        /// <summary>
        /// The single UV value is blended into forecast day 0, and list entry i into day i+1. The
        /// forecast therefore needs at least one more day than the list, or the indexing throws.
        /// Results are rounded to one decimal, for example 6 against 4 becomes 5.0.
        /// </summary>
        private static void MappingUvWeatherForcastResult(List<UvOpenWeatherIndex> uvOpenWeatherIndexList, UvOpenWeatherIndex weatherUvModel, WeatherModel auxWeatherModel)
        {
            var forecastDate = DateTime.ParseExact(auxWeatherModel.forecast.forecastday[0].date, "yyyy-MM-dd", CultureInfo.InvariantCulture);


            // Only the day of the month is compared, so days with the same number in different
            // months also match.
            if (weatherUvModel.date_iso.Day == forecastDate.Day)
            {
                var forecastHigher = auxWeatherModel.forecast.forecastday[0].day.uv > weatherUvModel.value;
                var avg = Math.Abs(auxWeatherModel.forecast.forecastday[0].day.uv - weatherUvModel.value) / 2;

                if (forecastHigher)
                {
                    auxWeatherModel.forecast.forecastday[0].day.uv = Math.Round(auxWeatherModel.forecast.forecastday[0].day.uv - avg, 1);
                }
                else
                {
                    auxWeatherModel.forecast.forecastday[0].day.uv = Math.Round(auxWeatherModel.forecast.forecastday[0].day.uv + avg, 1);
                }
            }

          

            for (var i = 0; i < uvOpenWeatherIndexList.Count; i++)
            {

                forecastDate = DateTime.ParseExact(auxWeatherModel.forecast.forecastday[i+1].date, "yyyy-MM-dd", CultureInfo.InvariantCulture);


                if (uvOpenWeatherIndexList[i].date_iso.Day == forecastDate.Day)
                {
                    var forecastHigher = auxWeatherModel.forecast.forecastday[i + 1].day.uv > uvOpenWeatherIndexList[i].value;
                    var avg = Math.Abs(auxWeatherModel.forecast.forecastday[i + 1].day.uv - uvOpenWeatherIndexList[i].value) / 2;

                    if (forecastHigher)
                    {
                        auxWeatherModel.forecast.forecastday[i + 1].day.uv = Math.Round(auxWeatherModel.forecast.forecastday[i + 1].day.uv - avg, 1);
                    }
                    else
                    {
                        auxWeatherModel.forecast.forecastday[i + 1].day.uv = Math.Round(auxWeatherModel.forecast.forecastday[i + 1].day.uv + avg, 1);
                    }
                }
            }
        }

        /// <summary>
        /// Walks every hourly entry of every forecast day in order, with i pointing into the
        /// three-hourly list. i advances only on an exact timestamp match, so both lists must be
        /// ascending. The half-difference found at a matched hour keeps being applied to the
        /// following unmatched hours until the next match. Before the first match the offset is
        /// zero. For example, 20°C against 16 gives an offset of 2, so that hour becomes 18 and the
        /// next hour's 21 becomes 19.
        /// </summary>
        private static void MappingResult(FiveDaysModel weatherFiveDaysModel, WeatherModel auxWeatherModel)
        {
            var temp = 0.0;
            var tempB = false;

            var windSpeed = 0.0;
            var windSpeedB = false;

            int i = 0;

            // This parses the first entry up front, so the three-hourly list must not be empty.
            var fiveDayTime = DateTime.ParseExact(weatherFiveDaysModel.list[i].dt_txt, "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US", false));

            for (var dayIndex = 0; dayIndex < auxWeatherModel.forecast.forecastday.Count; dayIndex++)
            {
                for (var hourIndex = 0; hourIndex < auxWeatherModel.forecast.forecastday[dayIndex].hour.Count; hourIndex++)
                {
                    var weatherHour = DateTime.ParseExact(auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].time, "yyyy-MM-dd HH:mm", new CultureInfo("en-US", false));
                    // Once the list is used up, fiveDayTime keeps its last value, so no further
                    // matches occur and the last offset carries on to the end.
                    if (weatherFiveDaysModel.list.Count > i)
                    {
                        fiveDayTime = DateTime.ParseExact(weatherFiveDaysModel.list[i].dt_txt, "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-US", false));
                    }

                    if (fiveDayTime == weatherHour)
                    {
                        tempB = auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].temp_c > weatherFiveDaysModel.list[i].main.temp;
                        temp = Math.Abs(auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].temp_c - weatherFiveDaysModel.list[i].main.temp);
                        temp = temp / 2;

                        windSpeedB = auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].wind_kph > weatherFiveDaysModel.list[i].wind.speed * 3.6;
                        windSpeed = Math.Abs(auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].wind_kph - weatherFiveDaysModel.list[i].wind.speed * 3.6);
                        windSpeed = windSpeed / 2;

                      


                        // Rain is reconciled over the matched hour and the two that follow it,
                        // covering the three-hour span of one entry.
                        MappingRain(weatherFiveDaysModel.list[i].rain, auxWeatherModel.forecast.forecastday[dayIndex], hourIndex);




                        i++;
                    }

                    if (tempB)
                    {
                        auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].temp_c = auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].temp_c - temp;
                    }
                    else
                    {
                        auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].temp_c = auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].temp_c + temp;
                    }

                    if (windSpeedB)
                    {
                        auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].wind_kph = auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].wind_kph - windSpeed;
                    }
                    else
                    {
                        auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].wind_kph = auxWeatherModel.forecast.forecastday[dayIndex].hour[hourIndex].wind_kph + windSpeed;
                    }
                }
            }
        }




        /// <summary>
        /// Reconciles three hourly rain values starting at index, so index+2 must still fall within
        /// the day's hours. If this source has no rain but the base predicts some, the three hours
        /// are cleared to 0.01 mm. If both predict rain, the difference from this source's total is
        /// spread evenly. If only this source predicts rain, nothing changes.
        /// </summary>
        private static void MappingRain(WeatherData.Rain rain, Forecastday forecastday, int index)
        {
            if (rain == null || Math.Abs(rain.RainMm) <= 0)
            {
                if (forecastday.hour[index].will_it_rain != 0 || forecastday.hour[index + 1].will_it_rain != 0 || forecastday.hour[index + 2].will_it_rain != 0)
                {
                    forecastday.hour[index].will_it_rain = 0;
                    forecastday.hour[index + 1].will_it_rain = 0;
                    forecastday.hour[index + 2].will_it_rain = 0;
                    forecastday.hour[index].precip_mm = 0.01;
                    forecastday.hour[index + 1].precip_mm = 0.01;
                    forecastday.hour[index + 2].precip_mm = 0.01;
                }
            }

            if (rain != null)
            {
                if (Math.Abs(rain.RainMm) > 0)
                {
                    if (forecastday.hour[index].will_it_rain != 0 || forecastday.hour[index + 1].will_it_rain != 0 || forecastday.hour[index + 2].will_it_rain != 0)
                    {
                        var totalMessureFive = forecastday.hour[index].precip_mm + forecastday.hour[index + 1].precip_mm + forecastday.hour[index + 2].precip_mm;
                        // Example: hours at 0.5, 0.2 and 0.3 total 1.0; against 2.2 mm each hour
                        // gains 0.4, giving 0.9, 0.6 and 0.7.
                        var diffrentMessure = (rain.RainMm - totalMessureFive) / 3;

                        // Each hour is clamped at zero and rounded to two decimals, so the three
                        // values can end up summing to more than the source total.
                        forecastday.hour[index].precip_mm = Math.Round(Math.Max(0, forecastday.hour[index].precip_mm + diffrentMessure), 2);
                        forecastday.hour[index + 1].precip_mm = Math.Round(Math.Max(0, forecastday.hour[index + 1].precip_mm + diffrentMessure), 2);
                        forecastday.hour[index + 2].precip_mm = Math.Round(Math.Max(0, forecastday.hour[index + 2].precip_mm + diffrentMessure), 2);
                    }
                }
            }

        }
    }
}
