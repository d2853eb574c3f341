namespace ZENLAVO.Utils
{
    /// <summary>
    /// What the ICM configuration entry tells of this product.
    /// </summary>
    public interface IICMSettings
    {
        string BrandID { get; }
        string DeviceGUID { get; }
        string InstalledZENLAVOOnString { get; }
    }
}
