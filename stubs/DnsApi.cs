// Stand-in for the Vanara.PInvoke.DnsApi binding and the Windows DNS API (dnsapi.dll) behind it,
// which these Linux machines lack. It holds only what src/ServiceDiscovery.cs uses: the instance lives
// in unmanaged memory, and a request is reported on standard error and completed on another thread.
// On Windows the real Vanara.PInvoke.DnsApi package replaces it.
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Vanara.PInvoke
{
    public static class DnsApi
    {
        private const uint ERROR_SUCCESS = 0;
        private const uint ERROR_INVALID_PARAMETER = 87;
        private const uint DNS_REQUEST_PENDING = 9506;

        public delegate void DNS_SERVICE_REGISTER_COMPLETE(uint Status, IntPtr pQueryContext, IntPtr pInstance);

        public struct DNS_SERVICE_CANCEL
        {
        }

        public struct DNS_SERVICE_REGISTER_REQUEST
        {
            public uint Version;
            public uint InterfaceIndex;
            public IntPtr pServiceInstance;
            public DNS_SERVICE_REGISTER_COMPLETE pRegisterCompletionCallback;
            public IntPtr pQueryContext;
            public HANDLE hCredentials;
            public bool unicastEnabled;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ServiceInstance
        {
            public IntPtr InstanceName;
            public IntPtr HostName;
            public ushort Port;
        }

        public class SafePDNS_SERVICE_INSTANCE : SafeHANDLE
        {
            public SafePDNS_SERVICE_INSTANCE(IntPtr handle) : base(handle, true)
            {
            }

            /// <summary>
            /// This stub frees its own unmanaged copies with FreeHGlobal, whereas the real safe
            /// handle releases the instance through DnsServiceFreeInstance.
            /// </summary>
            protected override bool InternalReleaseHandle()
            {
                var instance = Marshal.PtrToStructure<ServiceInstance>(handle);
                Marshal.FreeHGlobal(instance.InstanceName);
                Marshal.FreeHGlobal(instance.HostName);
                Marshal.FreeHGlobal(handle);
                return true;
            }
        }

        /// <summary>
        /// Only the two names and the port are kept here; the IP addresses, priority, weight and
        /// key/value properties are ignored, unlike the real DnsServiceConstructInstance, which
        /// copies them into the instance.
        /// </summary>
        public static SafePDNS_SERVICE_INSTANCE DnsServiceConstructInstance(string pServiceName, string pHostName,
            IntPtr pIp4, IntPtr pIp6, ushort wPort, ushort wPriority, ushort wWeight, uint dwPropertiesCount,
            string[] keys, string[] values)
        {
            if (string.IsNullOrEmpty(pServiceName) || string.IsNullOrEmpty(pHostName))
            {
                return new SafePDNS_SERVICE_INSTANCE(IntPtr.Zero);
            }
            var instance = new ServiceInstance
            {
                InstanceName = Marshal.StringToHGlobalUni(pServiceName),
                HostName = Marshal.StringToHGlobalUni(pHostName),
                Port = wPort,
            };
            IntPtr ptr = Marshal.AllocHGlobal(Marshal.SizeOf<ServiceInstance>());
            Marshal.StructureToPtr(instance, ptr, false);
            return new SafePDNS_SERVICE_INSTANCE(ptr);
        }

        /// <summary>
        /// The cancel argument is ignored here, whereas the real call fills it so the pending
        /// request can later be cancelled.
        /// </summary>
        public static uint DnsServiceRegister(ref DNS_SERVICE_REGISTER_REQUEST pRequest, ref DNS_SERVICE_CANCEL pCancel)
        {
            return Send("registered", pRequest);
        }

        public static uint DnsServiceDeRegister(ref DNS_SERVICE_REGISTER_REQUEST pRequest, ref DNS_SERVICE_CANCEL pCancel)
        {
            return Send("deregistered", pRequest);
        }

        private static uint Send(string action, DNS_SERVICE_REGISTER_REQUEST request)
        {
            if (request.pServiceInstance == IntPtr.Zero)
            {
                return ERROR_INVALID_PARAMETER;
            }
            var instance = Marshal.PtrToStructure<ServiceInstance>(request.pServiceInstance);
            Console.Error.WriteLine($"DnsApi stand-in: {action} {Marshal.PtrToStringUni(instance.InstanceName)} " +
                $"on {Marshal.PtrToStringUni(instance.HostName)} port {instance.Port}");
            Task.Run(() => request.pRegisterCompletionCallback(ERROR_SUCCESS, request.pQueryContext, request.pServiceInstance));
            return DNS_REQUEST_PENDING;
        }
    }

    public static class Ws2_32
    {
    }
}
