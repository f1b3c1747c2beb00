using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Torritix.Obviria.ServiceShell.Core.Channels.ValidatedNamedPipe;

// The module GUID, as every service module declares it.
[assembly: Guid("5b0f3c8e-3f5e-4c4a-9a51-0c7d1f2e8a11")]

namespace Torritix.Obviria.ShellTest
{
    /// <summary>The test module's service contract.</summary>
    [ServiceContract]
    public interface IShellTestEcho
    {
        /// <summary>Returns the text with the name of the application domain that serves it.</summary>
        [OperationContract]
        string Echo(string text);

        /// <summary>The validated-channel handshake, as the principals serve it.</summary>
        [OperationContract]
        void InitSecurity(string mainModuleName, long initialSequence);
    }

    /// <summary>The test module's service.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    internal sealed class ShellTestEcho : IShellTestEcho
    {
        public string Echo(string text) => text + " from " + AppDomain.CurrentDomain.FriendlyName;

        public void InitSecurity(string mainModuleName, long initialSequence)
        {
            if (!ValidatedNamedPipeInit.InitializeCallingProcess(mainModuleName, initialSequence))
            {
                throw new InvalidOperationException("Validated channel initialization refused");
            }
        }
    }
}
