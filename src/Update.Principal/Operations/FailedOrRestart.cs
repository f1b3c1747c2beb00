 

/*
 * A byte of driver package outcomes; the two restart values differ only by 128.
 */
namespace Torritix.Obviria.Update.Operations
{
    public enum FailedOrRestart : byte { DriverPkgSucceeded = 0, DriverPkgFailedToInstall = 128, SystemRestartRequired1 = 64, SystemRestartRequired2 = 192 }
}
