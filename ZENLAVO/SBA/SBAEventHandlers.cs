/*
 * Declares handler delegates for AR detection and connection completion events.
 */
namespace ZENLAVO.SBA
{
    public delegate void ARDetectionEventHandler(object sender, ARDetectionEventArgs e);
    public delegate void ConnectionCompleteEventHandler(object sender, ConnectionCompleteEventArgs e);
}
