using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;

using System.Windows;
using System.Windows.Input;

using ZACSCommon;
using ZAData;

namespace CmnTelem
{
    /// <summary>
    /// Telemetry sink that turns sub-type events into analytics events and screen views through a
    /// single tracker.
    /// </summary>
    public class GoogleAnalyticsSink<TSubType> : ITelemetrySink<TSubType>
    {
        public delegate bool GetSubEventDetails(TSubType SubType, out string category, out string action);

        private GetSubEventDetails m_GetSubEventDetails;

        private const string TRACKING_ID = "UA-XXXXXXX-X"; //ZA
        private static readonly long DUMMY_VALUE_FOR_GA = 1;

        private GoogleAnalytics.Tracker tracker;

        public delegate Key MapSubTypeToKey(TSubType SubType);

        private MapSubTypeToKey m_MapSubTypeToKey;
        
        public event TelemetryConfirmationHandler<TSubType> TelemetryConfirmationHandlerEvent;
        public GoogleAnalyticsSink(MapSubTypeToKey MapSubTypeToKey, GetSubEventDetails GetSubEventDetails)
        {
            //just in case debug endpoint gets enabled... force to use production endpoint
            GoogleAnalyticsManager.Current.IsDebug = false;

            //Need dispatch period zero for optimal time use in Windows
            GoogleAnalyticsManager.Current.DispatchPeriod = TimeSpan.Zero;
            // These settings act on the shared manager, so building a second sink reapplies them
            // for every tracker.
            GoogleAnalyticsManager.Current.AppOptOut = false;

            //we dont want caching - we will let server get what it needs without Google SDK caching.
            GoogleAnalyticsManager.Current.BustCache = true;

            // Both delegates are required; Submit and SubmitCustomEvent call them without checking
            // for null.
            if (MapSubTypeToKey == null)
                throw new Exception("logic error:  null MapSubTypeToKey");

            m_MapSubTypeToKey = MapSubTypeToKey;  
            
            if (GetSubEventDetails == null)
                throw new Exception("logic error:  null GetSubEventDetails");

            m_GetSubEventDetails = GetSubEventDetails;
            tracker = GoogleAnalyticsManager.Current.CreateTracker(TRACKING_ID);
        }

        /// <summary>
        /// The value sent is the mapped parameter truncated to a whole number: "12.9" becomes 12.
        /// An unparsable value is logged and sent as 0.
        /// </summary>
        public void Submit(TSubType SubType, Dictionary<Key, string> SubmitParams)
        {
            long value = 0;
            string valueAsString;

            Key mappedKey = m_MapSubTypeToKey.Invoke(SubType);

            string label = null;

            // For MethodName the method name becomes the label and the value is forced to 1,
            // because a zero value is rejected.
            if (mappedKey == Key.MethodName)
            {
                //mapped the key to "Method Name" which is an exception -  
                // we want this as part of the Label since we don't want a value
                SubmitParams.TryGetValue(Key.MethodName, out label);
                value = DUMMY_VALUE_FOR_GA;//Google Analytics API throws if value is zero!
            }
            else if (mappedKey != Key.NO_KEY_MAPPING)
            {
                //found a mapping to a key
                if (SubmitParams.TryGetValue(mappedKey, out valueAsString))
                {
                    //label is the key we have mapped for theactual submission
                    //i.e. ABC_test will get mapped to TestExecutionTime
                    //thus the Google Analytics Report will show label TestExecutionTime and include the value
                    label = mappedKey.ToString();

                    double valueAsDouble = 0;
                    // Parsed with en-US rules so that a comma thousands separator such as
                    // "1,234.5" reads as 1234.5 whatever the user's locale.
                    if (double.TryParse(valueAsString, NumberStyles.Number, CultureInfo.CreateSpecificCulture("en-US"), out valueAsDouble))
                        value = (long)valueAsDouble;
                    else
                        Logger.Warning("[SubmitThread] Unable to parse as double: {0}", valueAsString);
                }
            }
            SubmitCustomEvent(SubType, label, value);
        }

        public void Refresh()
        {
            // Makes a new tracker so that it picks up provider values that change at run time,
            // such as language and version.
            tracker = GoogleAnalyticsManager.Current.CreateTracker(TRACKING_ID);
        }
        /// <summary>
        /// Submit a Google Analytics page view
        /// </summary>
        /// <param name="pageName"></param>
        public void SubmitPage(string pageName)
        {
            tracker.Send(GoogleAnalytics.HitBuilder.CreateScreenView(pageName).Build());
        }
        /// <summary>
        /// Submit a Google Analytics custom event
        /// </summary>
        /// <param name="SubType"></param>
        /// <param name="label"></param>
        /// <param name="value"></param>
        public void SubmitCustomEvent(TSubType SubType, string label = null, long value = 0)
        {
            string category;
            string action;

            // The delegate decides whether the sub-type is reported; on false nothing is sent and
            // no confirmation is raised.
            if (m_GetSubEventDetails.Invoke(SubType, out category, out action))
            {
                Logger.Info("Google Analytics Message: category={0} action={1}", category, action);
                IDictionary<string, string> dictionary = GoogleAnalytics.HitBuilder.CreateCustomEvent(category, action, label, value).Build();
                tracker.Send(dictionary);

                //fire and forget - but until the upgrade to += syntax is made, just fake it.
                if (TelemetryConfirmationHandlerEvent != null)
                    TelemetryConfirmationHandlerEvent(this, new TelemetrySinkConfirmationArgs<TSubType>(SubType, true));
            }
            else
                Logger.Info("Google Analytics Message DROPPED: category={0} action={1}", category, action);
        }
    }
}
