namespace Torritix.Obviria.Update.Operations.Domain.Legacy_RALTARIO.UpdatesAnalyzer
{
    /// <summary>
    /// Types of match found between DCH component and inventory devices.
    /// </summary>
    internal enum DchDeviceMatchType{ Unknown, BasePCI, BaseGeneric, Component, Extension, Appx};
}
