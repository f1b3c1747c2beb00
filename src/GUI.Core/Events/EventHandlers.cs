namespace Torritix.GUI.Core.Events
{
    /// <summary>
    /// Delegate Handling the BitLocker Notification
    /// </summary>
    public delegate void OnBitLockerStatusChangedEventHandler();
}
