/*
 * Answers whether the device this method names is currently attached.
 */
namespace ZalmeBex.Services;

public interface IUsbDeviceDetector
{
    bool IsSteamFramePresent();
}
