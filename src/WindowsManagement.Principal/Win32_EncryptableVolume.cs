/*
 * Serves every encryptable volume known to WMI, one model per volume. Each Get overload reads the
 * instance collection and sizes an array to its Count. It then fills the array in enumeration
 * order, wrapping each instance in a Win32_EncryptableVolumeModelFinal. The second overload passes
 * the caller's property names through, so only those properties are copied. Any exception is
 * logged and turns into an empty array, so callers never receive a partly filled result.
 */
using System;
using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// WCF uses one instance for all calls. No per-call state lives here, so sharing it across
    /// calls keeps nothing between them.
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.Single )]
    internal class Win32_EncryptableVolume : IWin32_EncryptableVolume
    {
        #region Data Members

        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger( typeof( Win32_EncryptableVolume ) );

        #region Dependent Compositions

        #endregion Dependent Compositions

        #region Singleton Properties
        #endregion Singleton Properties

        #region Update-able Simple Properties
        #endregion Update-able Simple Properties

        #endregion Data Members

        #region Service Operations

        #region Get
        public Win32_EncryptableVolumeModel[] Get()
        {
            try
            {
                var collection = Torritix.Obviria.FrameworkCore.WMI.EncryptableVolume.GetInstances();
                // The array has exactly one slot per instance, so with three volumes, indexes 0 to
                // 2 are filled in the order the enumerator yields them.
                var models = new Win32_EncryptableVolumeModel[collection.Count];
                var iterator = collection.GetEnumerator();
                for( int index = 0; index < collection.Count; ++index )
                {
                    // The enumerator starts before the first element, so it is advanced before
                    // Current is read. The loop bound comes from Count, not from MoveNext's
                    // result.
                    iterator.MoveNext();
                    var volume = (Torritix.Obviria.FrameworkCore.WMI.EncryptableVolume) iterator.Current;
                    models[index] = new Win32_EncryptableVolumeModelFinal( volume );
                } // end for ( int index = 0; index < collection.Count; ++index )
                return models;
            } // end try
            catch ( Exception exception )
            {
                _Logger.Error( exception.ToString(), exception );
                // Any partly built array is discarded here. An empty result therefore means either
                // no volumes or a failed read, and only the log tells which.
                return new Win32_EncryptableVolumeModel[0];
            } // end catch ( Exception exception )
        } // end Get()
        #endregion Get

        #region Get
        public Win32_EncryptableVolumeModel[] Get( System.String[] selectedProperties )
        {
            try
            {
                var collection = Torritix.Obviria.FrameworkCore.WMI.EncryptableVolume.GetInstances();
                var models = new Win32_EncryptableVolumeModel[collection.Count];
                var iterator = collection.GetEnumerator();
                for( int index = 0; index < collection.Count; ++index )
                {
                    iterator.MoveNext();
                    var volume = (Torritix.Obviria.FrameworkCore.WMI.EncryptableVolume) iterator.Current;
                    // A null selectedProperties makes this constructor throw, which lands in the
                    // catch below and yields an empty array.
                    models[index] = new Win32_EncryptableVolumeModelFinal( volume, selectedProperties );
                } // end for ( int index = 0; index < collection.Count; ++index )
                return models;
            } // end try
            catch ( Exception exception )
            {
                _Logger.Error( exception.ToString(), exception );
                return new Win32_EncryptableVolumeModel[0];
            } // end catch ( Exception exception )
        } // end Get( System.String[] selectedProperties )
        #endregion Get

        #region PerformAction

        #endregion PerformAction

        #endregion Service Operations
    } // end class Win32_EncryptableVolume : IWin32_EncryptableVolume
} // end namespace Torritix.Obviria.WindowsManagement
