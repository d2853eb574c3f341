/*
 * Exposes the brand, device GUID and current version as read-only values.
 */
using System;

namespace ZENLAVO
{
    public interface IZUPLoadSetting
    {
        string BrandID { get; }
        string DeviceGUID { get; }
        System.Version CurrentVersion { get; }
    }
}
