// Stand-in for the analytics SDK (an analytics service, not rebuilt): trackers build each hit
// as the SDK's parameter dictionary and hand it to the manager, which writes it to the trace.
// Nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace GoogleAnalytics
{
    public struct Dimensions
    {
        public Dimensions(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
    }

    public interface IPlatformInfoProvider
    {
        string AnonymousClientId { get; }
        int? ScreenColors { get; }
        Dimensions? ScreenResolution { get; }
        Dimensions? ViewPortResolution { get; }
        string UserLanguage { get; }
        string UserAgent { get; }
        string LocationOverride { get; }
        string DataSource { get; }
        event EventHandler ScreenResolutionChanged;
        event EventHandler ViewPortResolutionChanged;
        void OnTracking();
    }

    public class TrackerManager
    {
        private readonly IPlatformInfoProvider _platform;

        public TrackerManager(IPlatformInfoProvider platformInfoProvider) { _platform = platformInfoProvider; }

        /// <summary>
        /// In this stub IsDebug, DispatchPeriod and BustCache are only stored; Dispatch reads none
        /// of them, so hits are never batched, redirected to a debug endpoint or cache-busted.
        /// </summary>
        public bool IsDebug { get; set; }
        public TimeSpan DispatchPeriod { get; set; }
        public bool AppOptOut { get; set; }
        public bool BustCache { get; set; }

        public virtual Tracker CreateTracker(string propertyId) { return new Tracker(this, propertyId); }

        internal void Dispatch(Tracker tracker, IDictionary<string, string> hit)
        {
            if (AppOptOut)
                return;
            _platform.OnTracking();
            // Only these fields are added; the provider's user agent, screen, viewport and
            // location values are never read here.
            var full = new Dictionary<string, string>(hit)
            {
                ["tid"] = tracker.PropertyId, ["cid"] = _platform.AnonymousClientId, ["an"] = tracker.AppName,
                ["av"] = tracker.AppVersion, ["aiid"] = tracker.AppInstallerId, ["ul"] = _platform.UserLanguage, ["ds"] = _platform.DataSource,
            };
            Trace.WriteLine("analytics hit: " + string.Join("&", full.Select(p => p.Key + "=" + p.Value)));
        }
    }

    public class Tracker
    {
        private readonly TrackerManager _manager;

        internal Tracker(TrackerManager manager, string propertyId) { _manager = manager; PropertyId = propertyId; }

        public string PropertyId { get; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string AppInstallerId { get; set; }

        public void Send(IDictionary<string, string> hit) { _manager.Dispatch(this, hit); }
    }

    public class HitBuilder
    {
        private readonly Dictionary<string, string> _data = new Dictionary<string, string>();

        public static HitBuilder CreateScreenView(string screenName)
        {
            var hit = new HitBuilder();
            hit._data["t"] = "screenview";
            hit._data["cd"] = screenName;
            return hit;
        }

        public static HitBuilder CreateCustomEvent(string category, string action, string label, long value)
        {
            var hit = new HitBuilder();
            hit._data["t"] = "event";
            hit._data["ec"] = category;
            hit._data["ea"] = action;
            if (label != null)
                hit._data["el"] = label;
            hit._data["ev"] = value.ToString();
            return hit;
        }

        public IDictionary<string, string> Build() { return new Dictionary<string, string>(_data); }
    }
}
