using System.Collections.Generic;

namespace License
{
    /// <summary>
    /// A feature, whether it is on and how its control shows. The visibility is kept as its
    /// number (Visible 0, Hidden 1, Collapsed 2), so the class loads where WPF does not.
    /// </summary>
    public class Feature
    {
        private readonly int _visibility;

        public Feature(FeatureIdentifiers id, System.Windows.Visibility visibility, bool enabled) : this(id, enabled, (int)visibility) { }

        internal Feature(FeatureIdentifiers id, bool enabled, int visibility)
        {
            Id = id;
            Enabled = enabled;
            _visibility = visibility;
        }

        /// <summary>
        /// A feature the licence decides: shown when on, collapsed when off.
        /// </summary>
        internal Feature(FeatureIdentifiers id, bool enabled) : this(id, enabled, enabled ? 0 : 2) { }

        public FeatureIdentifiers Id { get; private set; }
        public bool Enabled { get; private set; }
        public System.Windows.Visibility Visibility { get { return (System.Windows.Visibility)_visibility; } }
    }

    /// <summary>
    /// A brand's feature table; a feature added twice keeps the later entry.
    /// </summary>
    public class FeatureList
    {
        private readonly Dictionary<FeatureIdentifiers, Feature> _features = new Dictionary<FeatureIdentifiers, Feature>();

        public void Add(Feature feature)
        {
            _features[feature.Id] = feature;
        }

        public bool TryGet(FeatureIdentifiers id, out Feature feature)
        {
            return _features.TryGetValue(id, out feature);
        }
    }
}
