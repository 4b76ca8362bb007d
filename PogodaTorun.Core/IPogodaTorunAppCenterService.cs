/*
 * Declares a contract for reporting errors and named events, each optionally with string
 * properties, and for timing an event through a metric delegate.
 */
using System;
using System.Collections.Generic;

namespace PogodaTorun.Core
{
    public interface IPogodaTorunAppCenterService
    {
        void TrackError(Exception ex);
        void TrackError(Exception ex, IDictionary<string, string> properties);
        void TrackEvent(string eventName);
        void TrackEvent(string eventName, IDictionary<string, string> properties);

        void TrackTimedEvent(string eventName, Delegates.MetricDelegate @delegate);
    }
}
