/*
 * Turns raw text responses into display models: a comma-separated list of current readings, six
 * lines of "x,y|x,y" graph series, and a '$'-separated forecast with ten fields per day. The
 * parsers return null when input is too short or, for graphs, when any series fails. The graph
 * parser runs its six series concurrently on the thread pool. Helpers clean strings, map Roman
 * month numerals and weekday abbreviations, and turn wind angles into compass points. Every label
 * comes from Translator, which builds a new language binder on each access.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MvvmCross.Localization;
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    public class StringHelper
    {
        /// <summary>
        /// Keyed by Constants.GeneralNamespace and the runtime type name; a new binder is built on
        /// every access.
        /// </summary>
        public IMvxLanguageBinder Translator => new MvxLanguageBinder(Constants.GeneralNamespace, GetType().Name);

        public CurrentConditionsModel ParseCurrentConditions(string str)
        {
            // Line breaks are removed so they cannot end up inside field values. Input with no
            // comma returns a model with an empty Parameters list, not null.
            str = str.Replace("\n", "");
            var model = new CurrentConditionsModel();
            model.Parameters = new MvxObservableCollection<ParameterModel>();

            if (str.Contains(","))
            {
                var values = str.Split(',');

                // Fields up to index 19 are read, so fewer than 20 fields returns null instead of
                // hitting an index error.
                if (values.Length < 20)
                    return null;

                model.Parameters.Add(new ParameterModel(Translator.GetText("Temperature"), values[0], " °C"));
                model.Parameters.Add(new ParameterModel(Translator.GetText("Humidity"), values[1], " %"));
                model.Parameters.Add(new ParameterModel(Translator.GetText("AirPressure"), values[2], " hPa"));
                model.Parameters.Add(new ParameterModel(Translator.GetText("AirPressureAsl"), values[3], " hPa"));
                model.Parameters.Add(new ParameterModel(Translator.GetText("Precipitation1h"), values[4], " mm"));
                model.Parameters.Add(new ParameterModel(Translator.GetText("Precipitation24h"), values[5], " mm"));
                // A wind speed containing "//" is treated as missing and gets no row.
                if (!values[16].Contains("//"))
                {
                    model.Parameters.Add(new ParameterModel(Translator.GetText("Wind"), values[16], " m/s"));
                }
                // A wind direction that fails to parse becomes "--", so that row is left out too.
                if (!WindDirection(values[17]).Contains("--"))
                {
                    // The unit slot carries the raw angle, so "90" shows as E with "90°".
                    model.Parameters.Add(new ParameterModel(Translator.GetText("WindDirection"), WindDirection(values[17]), WindDirectionDeg(values[17])));
                }
                if (!values[18].Contains("//"))
                {
                    model.Parameters.Add(new ParameterModel(Translator.GetText("WindMax10min"), values[18], " m/s"));
                }
                if (!WindDirection(values[19]).Contains("--"))
                {
                    model.Parameters.Add(new ParameterModel(Translator.GetText("WindDirectionMax10min"), WindDirection(values[19]), WindDirectionDeg(values[19])));
                }
                // Only an exact "-1" is shown as 0; other values pass through unchanged.
                if (values[13] == "-1")
                    values[13] = "0";
                model.Parameters.Add(new ParameterModel(Translator.GetText("SolarRadiation"), values[13], " W/m²"));
            }

            return model;
        }

        public async Task<DayGraphObservationsModel> ParseGraphsData(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;

            DayGraphObservationsModel model = new DayGraphObservationsModel();

            var sr = new System.IO.StringReader(str);

            // Any failure, including fewer than six lines (ReadLine then returns null and Split
            // throws), returns null rather than a partial model.
            try
            {
                var debugTime = DateTime.Now;

                DebugTimeDifference(debugTime, "Helper - start");

                // Lines are read in a fixed order: temperature, humidity, pressure, precipitation,
                // wind, solar radiation.
                var temperatureString = sr.ReadLine();
                var humidityString = sr.ReadLine();
                var airPressureString = sr.ReadLine();
                var precipitationString = sr.ReadLine();
                var windString = sr.ReadLine();
                var solarRadiationString = sr.ReadLine();

                // Each call starts its Task.Run at once, so the six series parse concurrently
                // until WhenAll.
                var taskTemperature = ParseDataCollection(temperatureString);

                DebugTimeDifference(debugTime, "Temperature - done");

                var taskHumidity = ParseDataCollection(humidityString);

                DebugTimeDifference(debugTime, "Humidity - done");

                var taskPressure = ParseDataCollection(airPressureString);

                DebugTimeDifference(debugTime, "Pressure - done");

                var taskPrecipation = ParseDataCollection(precipitationString);

                DebugTimeDifference(debugTime, "precipitation - done");

                var taskWind = ParseDataCollection(windString);

                DebugTimeDifference(debugTime, "wind - done");

                var taskSolarRadiation = ParseDataCollection(solarRadiationString);

                DebugTimeDifference(debugTime, "solar rad. - done");
                
                // WhenAll rethrows a series failure into the catch below; after it, .Result does
                // not block.
                await Task.WhenAll(taskTemperature, taskHumidity ,taskPressure, taskPrecipation, taskWind, taskSolarRadiation);

                DebugTimeDifference(debugTime, "when all - done");

                model.Temperature = taskTemperature.Result;

                DebugTimeDifference(debugTime, "model temp - done");

                model.Humidity = taskHumidity.Result;

                DebugTimeDifference(debugTime, "model hum - done");

                model.AirPressure = taskPressure.Result;

                DebugTimeDifference(debugTime, "model press - done");

                model.Precipitation = taskPrecipation.Result;

                DebugTimeDifference(debugTime, "model wind - done");

                model.Wind = taskWind.Result;

                DebugTimeDifference(debugTime, "model wind - done");

                model.SolarRadiation = taskSolarRadiation.Result;

                DebugTimeDifference(debugTime, "model solar rad - done");
            }
            catch
            {
                return null;
            }

            return model;
        }

        public ForecastModel ParseForcastData(string str)
        {
            ForecastModel model = new ForecastModel();
            model.Days = new MvxObservableCollection<ForecastDayModel>();
            
            // Per day the fields are date, weekday, pictogram, minimum, maximum, precipitation,
            // phenomena, pressure and two wind parts.
            string[] values = str.Split('$');
            
            // 5 to 9 fields passes this check but yields a model with zero days.
            if (values.Length < 5)
                return null;

            // Integer division drops a trailing partial day: 25 fields gives 2 days from fields
            // 0–19.
            var count = values.Length / 10;

            for (int i = 0; i < count; i++)
            {
                try
                {
                    var dayStart = i * 10;
                    var day = new ForecastDayModel();
                    day.Date = ReplaceRomanMonths(values[dayStart]);
                    day.Weekday = ResolveDay(values[dayStart + 1]);
                    day.Pictogram = ClearString(values[dayStart + 2]);
                    day.TempMinMax = ClearString(values[dayStart + 3]);
                    // A "-" minimum becomes "--" with no unit. Min "5" and max "12" give "5°C /
                    // 12°C".
                    if (day.TempMinMax != "-")
                    {
                        day.TempMinMax += "°C";
                    }
                    else
                    {
                        day.TempMinMax += "-";
                    }
                    day.TempMinMax += " / " + values[dayStart + 4] + "°C";
                    // ClearString runs again so the appended maximum loses any "(...)", "&nbsp;"
                    // or "*" too.
                    day.TempMinMax = ClearString(day.TempMinMax);
                    // " mm" is added unless the value is just "-".
                    day.Precipitation = ClearString(values[dayStart + 5]) + (ClearString(values[dayStart + 5]) == "-" ? "" : " mm");
                    day.Phenomena = ClearString(values[dayStart + 6]).ToLower();
                    day.AirPressure = ClearString(values[dayStart + 7]) + " hPa";
                    day.Wind = ClearString(values[dayStart + 8]);
                    // Reads as the cleaned speed, a comma, then the lowercased direction.
                    day.Wind += ", " + ClearString(values[dayStart + 9].ToLower());
                    // Each label is looked up through a newly built binder for every day.
                    day.AirPressureLabel = Translator.GetText("ForecastAirPressure");
                    day.WindLabel = Translator.GetText("ForecastWind");
                    day.PhenomenaLabel = Translator.GetText("ForecastPhenomena");
                    day.TempMinMaxLabel = Translator.GetText("ForecastTemperature");
                    day.PrecipitationLabel = Translator.GetText("ForecastPrecipitation");
                    model.Days.Add(day);
                }
                catch (IndexOutOfRangeException)
                {

                }
            }

            return model;
        }

        /// <summary>
        /// Each "|" item needs two comma parts that both parse with en-GB culture (period as
        /// decimal mark); any other item is dropped whole, so both lists stay the same length and
        /// aligned by index. "1,2.5|x,3|4,7" gives [1, 4] and [2.5, 7]. A null string throws inside
        /// Task.Run.
        /// </summary>
        private async Task<Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>>> ParseDataCollection(string data)
        {
            var result = new Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>>(new MvxObservableCollection<double>(), new MvxObservableCollection<double>());
            await Task.Run(() =>
            {
                foreach (var val in data.Split('|'))
                {
                    var valSplit = val.Split(',');
                    if(valSplit.Length > 1 && double.TryParse(valSplit[0], NumberStyles.Number, CultureInfo.CreateSpecificCulture("en-GB"), out var x) && double.TryParse(valSplit[1], NumberStyles.Number, CultureInfo.CreateSpecificCulture("en-GB"), out var y))
                    {
                        result.Item1.Add(x);
                        result.Item2.Add(y);
                    }
                }
            });

            return result;
        }

        public string Translate(string key)
        {
            return Translator.GetText(key);
        }
        
        public string ReplaceRomanMonths(string str)
        {
            // Only the first match in this chain is replaced, with each longer numeral tested
            // before the shorter ones it contains, so "5VIII" becomes "5.08".
            if (str.Contains("IX"))
            {
                str = str.Replace("IX", ".09");
            }
            else if (str.Contains("XII"))
            {
                str = str.Replace("XII", ".12");
            }
            else if (str.Contains("XI"))
            {
                str = str.Replace("XI", ".11");
            }
            else if (str.Contains("IV"))
            {
                str = str.Replace("IV", ".04");
            }
            else if (str.Contains("VIII"))
            {
                str = str.Replace("VIII", ".08");
            }
            else if (str.Contains("VII"))
            {
                str = str.Replace("VII", ".07");
            }
            else if (str.Contains("VI"))
            {
                str = str.Replace("VI", ".06");
            }
            else if (str.Contains("V"))
            {
                str = str.Replace("V", ".05");
            }
            else if (str.Contains("III"))
            {
                str = str.Replace("III", ".03");
            }
            else if (str.Contains("II"))
            {
                str = str.Replace("II", ".02");
            }
            else if (str.Contains("I"))
            {
                str = str.Replace("I", ".01");
            }

            // A lone X matches no branch above, so it is handled here: "12X" becomes "12.10".
            str = str.Replace("X", ".10");
            
            return str;
        }

        public string StripHtml(string str)
        {
            // Non-greedy match from "<" to the nearest ">"; (.|\n) lets a tag span lines.
            // "<b>5</b> mm" becomes "5 mm".
            var pattern = "<(.|\\n)*?>";

            return Regex.Replace(str, pattern, string.Empty);
        }

        public string ResolveDay(string str)
        {
            // Matches substrings in this order; a string matching none of them, the empty string
            // included, maps to Sunday.
            if (str.Contains("Pn"))
                return Translate("Monday");
            else if (str.Contains("Wt"))
                return Translate("Tuesday");
            else if (str.Contains("Śr"))
                return Translate("Wednesday");
            else if (str.Contains("Cz"))
                return Translate("Thursday");
            else if (str.Contains("Pt"))
                return Translate("Friday");
            else if (str.Contains("So"))
                return Translate("Saturday");

            return Translate("Sunday");
        }

        private string WindDirection(string direction)
        {
            double val;

            // Parses with the current culture; unparseable text gives "--", which callers use to
            // drop the row.
            if (double.TryParse(direction, out val))
                return WindDirectionSymbol(val);

            return "--";
        }

        private string WindDirectionDeg(string direction)
        {
            double val;

            // Returns the original text, not the parsed number, with a degree sign, or an empty
            // string when parsing fails.
            if (double.TryParse(direction, out val))
                return direction + "°";

            return string.Empty;
        }

        private string WindDirectionSymbol(double direction)
        {
            // Eight sectors of about 45°: 45 gives NE, 180 gives S and 300 gives NW. Angles below
            // 22, negatives included, or above 337 give N; 293 to 337 falls through to the final
            // NW branch.
            if (direction < 22 || direction > 337)
            {
                return "N";
            }
            else if (direction >= 22 && direction < 68)
            {
                return "NE";
            }
            else if (direction >= 68 && direction < 112)
            {
                return "E";
            }
            else if (direction >= 112 && direction < 158)
            {
                return "SE";
            }
            else if (direction >= 158 && direction < 202)
            {
                return "S";
            }
            else if (direction >= 202 && direction < 248)
            {
                return "SW";
            }
            else if (direction >= 248 && direction < 293)
            {
                return "W";
            }
            else
            {
                return "NW";
            }
        }

        public string ClearPictogramName(string pictogram)
        {
            // "Sun-New >" becomes "sun": lowercase first, then spaces, hyphens, "new" and ">" are
            // removed in that order.
            return pictogram.ToLower().Replace(" ", "").Replace("-", "").Replace("new", "").Replace(">", "");
        }

        public string ClearString(string str)
        {
            // Cuts from the first "(", removes every "&nbsp;", then removes only the first "*":
            // "12&nbsp;*3 (x)" becomes "123 ", keeping its trailing space.
            int index = str.IndexOf("(");
            if(index > -1)
                str = str.Substring(0, index);

            index = str.IndexOf("&nbsp;");
            if (index > -1)
            {
                str = Regex.Replace(str, "&nbsp;", string.Empty);
            }

            index = str.IndexOf("*");
            if (index > -1)
            {
                str = str.Substring(0, index) + str.Substring(index + 1, str.Length - index - 1);
            }

            return str;
        }

        private void DebugTimeDifference(DateTime time, string tag)
        {
        }
    }
}
