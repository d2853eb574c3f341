using System;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace ZACSCommon
{
    /// <summary>
    /// Localised strings and icons of an application's resources, in the forced culture when one
    /// is given, else in the thread's UI culture.
    /// </summary>
    public abstract class Resourcestore
    {
        private readonly ResourceManager _resources;

        protected Resourcestore(ResourceManager resources, CultureInfo forcedCulture)
        {
            _resources = resources;
            ForcedCulture = forcedCulture;
        }

        public CultureInfo ForcedCulture { get; private set; }

        /// <summary>
        /// Null when the string is absent.
        /// </summary>
        public string LoadString(string id)
        {
            try
            {
                return _resources.GetString(id, ForcedCulture);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to load string {0}: {1}", id, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Null when the icon is absent.
        /// </summary>
        public Icon LoadIcon(string id)
        {
            try
            {
                return _resources.GetObject(id, ForcedCulture) as Icon;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to load icon {0}: {1}", id, e.Message);
                return null;
            }
        }
    }
}
