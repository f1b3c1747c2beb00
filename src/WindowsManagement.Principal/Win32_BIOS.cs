/*
 * Serves the single BIOS record from WMI as a Win32_BIOSModel. Both Get overloads read every BIOS
 * instance, require exactly one, and wrap it in a Win32_BIOSModelFinal. The second overload also
 * passes the caller's property names to that wrapper. Any failure is logged, and the caller gets a
 * blank model instead of an exception.
 */
using System;
using System.Linq;
using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// WCF uses one instance of this class for all calls. No instance state is kept, so calls share
    /// nothing but the static logger.
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.Single )]
    internal class Win32_BIOS : IWin32_BIOS
    {
        #region Data Members

        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger( typeof( Win32_BIOS ) );

        #region Dependent Compositions

        #endregion Dependent Compositions

        #region Singleton Properties
        #endregion Singleton Properties

        #region Update-able Simple Properties
        #endregion Update-able Simple Properties

        #endregion Data Members

        #region Service Operations

        #region Get
        public Win32_BIOSModel Get()
        {
            try
            {
                // Single() throws if WMI reports zero BIOS instances or more than one, so either
                // case ends in the catch below.
                return new Win32_BIOSModelFinal( Torritix.Obviria.FrameworkCore.WMI.BIOS.GetInstances().Cast<Torritix.Obviria.FrameworkCore.WMI.BIOS>().Single() );
            } // end try
            catch ( Exception exception )
            {
                _Logger.Error( exception.ToString(), exception );
                // A default-constructed model tells the caller that the read failed without
                // faulting the service call.
                return new Win32_BIOSModel();
            } // end catch ( Exception exception )
        } // end Get()
        #endregion Get

        #region Get
        public Win32_BIOSModel Get( System.String[] selectedProperties )
        {
            try
            {
                // Same read as the parameterless Get. The property names are handed on unchanged
                // to the wrapper's constructor.
                return new Win32_BIOSModelFinal( Torritix.Obviria.FrameworkCore.WMI.BIOS.GetInstances().Cast<Torritix.Obviria.FrameworkCore.WMI.BIOS>().Single(), selectedProperties );
            } // end try
            catch ( Exception exception )
            {
                _Logger.Error( exception.ToString(), exception );
                return new Win32_BIOSModel();
            } // end catch ( Exception exception )
        } // end Get( System.String[] selectedProperties )
        #endregion Get

        #region PerformAction

        #endregion PerformAction

        #endregion Service Operations
    } // end class Win32_BIOS : IWin32_BIOS
} // end namespace Torritix.Obviria.WindowsManagement
