/*
 * Bindable holder for six daily observation series: temperature, pressure, humidity,
 * precipitation, wind and solar radiation. Each is a Tuple of two observable collections of
 * doubles. Every setter follows one pattern: skip if equal, store, then raise PropertyChanged for
 * that property.
 */
using System;
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    public class DayGraphObservationsModel : MvxNotifyPropertyChanged
    {
        private Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> temperature;
        public Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> Temperature
        {
			get
			{
                return temperature;
			}
			set
			{
				// Tuple.Equals compares its two items, and the collections compare by reference.
				// So a new Tuple that wraps the same two collection instances counts as equal and
				// raises no notification. Only a pair holding at least one different collection
				// does.
				if (Equals(temperature, value))
					return;
                temperature = value;
				RaisePropertyChanged(() => Temperature);
			}
        }

        private Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> airPressure;
        public Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> AirPressure
        {
			get
			{
                return airPressure;
			}
			set
			{
				if (Equals(airPressure, value))
					return;
                airPressure = value;
				RaisePropertyChanged(() => AirPressure);
			}
        }

        private Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> humidity;
        public Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> Humidity
        {
			get
			{
                return humidity;
			}
			set
			{
				if (Equals(humidity, value))
					return;
                humidity = value;
				RaisePropertyChanged(() => Humidity);
			}
        }

        private Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> precipitation;
        public Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> Precipitation
        {
			get
			{
                return precipitation;
			}
			set
			{
				if (Equals(precipitation, value))
					return;
                precipitation = value;
				RaisePropertyChanged(() => Precipitation);
			}
        }

        private Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> wind;
        public Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> Wind
        {
			get
			{
                return wind;
			}
			set
			{
				if (Equals(wind, value))
					return;
                wind = value;
				RaisePropertyChanged(() => Wind);
			}
        }

        private Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> solarRadiation;
        public Tuple<MvxObservableCollection<double>, MvxObservableCollection<double>> SolarRadiation
        {
			get
			{
                return solarRadiation;
			}
			set
			{
				if (Equals(solarRadiation, value))
					return;
                solarRadiation = value;
				RaisePropertyChanged(() => SolarRadiation);
			}
        }
    }
}
