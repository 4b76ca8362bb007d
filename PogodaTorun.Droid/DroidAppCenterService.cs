/*
 * Implements the core app's analytics and crash-reporting service on Android by forwarding each
 * call straight to App Center's Crashes and Analytics classes. The timed variant wraps an awaited
 * delegate in a metrics scope, so the measured duration covers the whole await. That variant
 * reports a failing delegate as an error.
 */
using AppCenter.Analytics.Metrics;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using PogodaTorun.Core;
using System;
using System.Collections;
using System.Collections.Generic;

namespace PogodaTorun.Droid
{
    public class DroidAppCenterService : IPogodaTorunAppCenterService
    {
        public void TrackError(Exception ex)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
        }

        public void TrackError(Exception ex, IDictionary<string, string> properties)
        {
            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, properties);
        }

        public void TrackEvent(string eventName)
        {
            Analytics.TrackEvent(eventName);
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties)
        {
            Analytics.TrackEvent(eventName, properties);
        }

        /// <summary>
        /// async void: the caller cannot await it, so an exception from the delegate is tracked
        /// here and not thrown.
        /// </summary>
        public async void TrackTimedEvent(string eventName, Delegates.MetricDelegate @delegate)
        {
            // The scope is disposed after the await and after any error tracking, so timing ends
            // even when the delegate fails.
            using (AnalyticsMetrics.TrackTimedEvent(eventName))
            {
                try
                {
                    await @delegate();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
        }
    }
}
