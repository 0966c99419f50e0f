/*
 * Registers a DNS service instance through the Windows DNS service API and later removes it,
 * blocking the caller until Windows reports completion. Advertise must run first, because it
 * stores the instance that Start and Stop both send; calling either before it throws
 * ArgumentNullException. Each request passes a GCHandle to a new TaskCompletionSource as context,
 * and RegisterCallback completes that source with the success flag. The caller waits only when the
 * call returns DNS_REQUEST_PENDING, then frees the handle. IsAdvertise holds the last confirmed
 * outcome: a successful register sets it, a successful deregister clears it, and failures leave it
 * unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Vanara.PInvoke;
using Vanara.InteropServices;
using static Vanara.PInvoke.DnsApi;
using static Vanara.PInvoke.Ws2_32;

namespace ServiceDiscovery
{
    public class ServiceDiscovery
    {
        private bool _advertise = false;
        private DNS_SERVICE_CANCEL _regCancel;
        private SafePDNS_SERVICE_INSTANCE _instance;
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable while a callback
        /// may still arrive; the ??= in Start or Stop creates it once and both reuse it.
        /// </summary>
        private DNS_SERVICE_REGISTER_COMPLETE _register_callback;

        public bool IsAdvertise => _advertise;

        public void Advertise(ServiceProfile serviceProfile)
        {
            // Builds the native instance from the profile with no IPv4 or IPv6 address, zero
            // priority and weight, and no properties; a second call replaces the stored instance.
            _instance = DnsServiceConstructInstance(
                serviceProfile.ServiceName,
                serviceProfile.ServiceHost,
                IntPtr.Zero,
                IntPtr.Zero,
                serviceProfile.ServicePort,
                0,
                0,
                0,
                null,
                null);
        }

        /// <summary>
        /// Runs when Windows completes a register or deregister request. The context pointer must
        /// be the GCHandle of the waiting TaskCompletionSource, which releases the blocked caller
        /// with whether Status reports success.
        /// </summary>
        public void RegisterCallback(uint Status, IntPtr pQueryContext, IntPtr pInstance)
        {
            (GCHandle.FromIntPtr(pQueryContext).Target  as TaskCompletionSource<bool>).SetResult(Status == Win32Error.ERROR_SUCCESS);
        }

        public void Start()
        {
            var tcs = new TaskCompletionSource<bool>();
            if (_instance == null) throw new ArgumentNullException("Parameter is not initialized");
            // The handle keeps the task source reachable and gives the callback a pointer it can
            // turn back into that source; it is freed at the end whatever result comes back.
            IntPtr ptr_tcs = GCHandle.ToIntPtr(GCHandle.Alloc(tcs));
            DNS_SERVICE_REGISTER_REQUEST request = default;
            request.Version                          = 1;
            request.InterfaceIndex                   = 0;
            request.pServiceInstance                 = (IntPtr)_instance;
            request.pRegisterCompletionCallback      = _register_callback ??= RegisterCallback;
            request.pQueryContext                    = ptr_tcs;
            request.hCredentials                     = HANDLE.NULL;
            request.unicastEnabled                   = false;
            var result = DnsServiceRegister(ref request, ref _regCancel);
            switch (result)
            {
                // Only this result waits for the callback, which marks the service as advertised if it
                // reports success; any other result returns at once and leaves IsAdvertise unchanged.
                case Win32Error.DNS_REQUEST_PENDING:
                    tcs.Task.Wait();
                    _advertise |= tcs.Task.Result;
                break;

            }
            GCHandle.FromIntPtr(ptr_tcs).Free();
        }

        public void Stop()
        {
            var tcs = new TaskCompletionSource<bool>();
            if (_instance == null) throw new ArgumentNullException("Parameter is not initialized");
            IntPtr ptr_tcs = GCHandle.ToIntPtr(GCHandle.Alloc(tcs));
            DNS_SERVICE_REGISTER_REQUEST request = default;
            request.Version = 1;
            request.InterfaceIndex = 0;
            request.pServiceInstance = (IntPtr)_instance;
            request.pRegisterCompletionCallback = _register_callback ??= RegisterCallback;
            request.pQueryContext = ptr_tcs;
            request.hCredentials = HANDLE.NULL;
            request.unicastEnabled = false;
            var result = DnsServiceDeRegister(ref request, ref _regCancel);
            switch (result)
            {
                case Win32Error.DNS_REQUEST_PENDING:
                    tcs.Task.Wait();
                    // A successful deregistration clears IsAdvertise, while a failure reported by
                    // the callback leaves it as it was.
                    _advertise &= !tcs.Task.Result;
                    break;

            }
            GCHandle.FromIntPtr(ptr_tcs).Free();
        }

    }
}
