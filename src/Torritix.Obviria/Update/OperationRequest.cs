using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// The request that started a service operation: who asked for it and through which service member.
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(UpdatesApplyRequest))]
    [KnownType(typeof(DriverRestoreRequest))]
    public class OperationRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OperationRequest"/> class.
        /// </summary>
        /// <param name="applicationInfo">The requesting application.</param>
        /// <param name="invocationName">The name of the service member that started the operation.</param>
        public OperationRequest(ApplicationInfo applicationInfo, string invocationName)
        {
            ApplicationInfo = applicationInfo ?? throw new ArgumentNullException(nameof(applicationInfo));
            InvocationName = invocationName;
        }

        /// <summary>Gets the requesting application.</summary>
        [DataMember] public ApplicationInfo ApplicationInfo { get; private set; }

        /// <summary>Gets the name of the requesting application.</summary>
        public string ApplicationName => ApplicationInfo?.Name;

        /// <summary>Gets the name of the service member that started the operation (e.g. "GetApplicableUpdatesData").</summary>
        [DataMember] public string InvocationName { get; private set; }
    }

    /// <summary>
    /// The request of an apply operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class UpdatesApplyRequest : OperationRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdatesApplyRequest"/> class.
        /// </summary>
        /// <param name="applicationInfo">The requesting application.</param>
        /// <param name="invocationName">The name of the service member that started the operation.</param>
        /// <param name="updateComponents">The updates to apply.</param>
        /// <param name="rebootConsent">Whether the user consented to an immediate reboot.</param>
        /// <param name="extendedParameters">The extended parameters.</param>
        public UpdatesApplyRequest(
            ApplicationInfo applicationInfo,
            string invocationName,
            List<TorritixUpdatePackageInfo> updateComponents,
            bool rebootConsent,
            Dictionary<string, object> extendedParameters)
            : base(applicationInfo, invocationName)
        {
            UpdateComponents = updateComponents ?? new List<TorritixUpdatePackageInfo>();
            RebootConsent = rebootConsent;
            ExtendedParameters = extendedParameters;
        }

        /// <summary>Gets the updates to apply.</summary>
        [DataMember] public List<TorritixUpdatePackageInfo> UpdateComponents { get; private set; }

        /// <summary>Gets whether the user consented to an immediate reboot.</summary>
        [DataMember] public bool RebootConsent { get; private set; }

        /// <summary>Gets the extended parameters.</summary>
        [DataMember] public Dictionary<string, object> ExtendedParameters { get; private set; }
    }

    /// <summary>
    /// The request of an advanced driver restore operation.
    /// </summary>
    [DataContract]
    [Serializable]
    public sealed class DriverRestoreRequest : OperationRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DriverRestoreRequest"/> class.
        /// </summary>
        /// <param name="applicationInfo">The requesting application.</param>
        /// <param name="invocationName">The name of the service member that started the operation.</param>
        /// <param name="rebootConsent">Whether the user consented to an immediate reboot.</param>
        /// <param name="extendedParameters">The extended parameters.</param>
        public DriverRestoreRequest(
            ApplicationInfo applicationInfo,
            string invocationName,
            bool rebootConsent,
            Dictionary<string, object> extendedParameters)
            : base(applicationInfo, invocationName)
        {
            RebootConsent = rebootConsent;
            ExtendedParameters = extendedParameters;
        }

        /// <summary>Gets whether the user consented to an immediate reboot.</summary>
        [DataMember] public bool RebootConsent { get; private set; }

        /// <summary>Gets the extended parameters.</summary>
        [DataMember] public Dictionary<string, object> ExtendedParameters { get; private set; }
    }
}
