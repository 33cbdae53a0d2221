// Stand-in for Microsoft.GroupPolicy.Interop: IGroupPolicyObject and GPClass, the local GPO COM
// object of Windows. Mono cannot wrap a registry handle, so GetRegistryKey hands none and says so
// in a failing HRESULT; the local machine GPO works only where Windows supplies the real object.
using System;

namespace Microsoft.GroupPolicy.Interop
{
   public interface IGroupPolicyObject
   {
      uint OpenDSGPO(string path, uint flags);
      uint OpenLocalMachineGPO(uint flags);
      uint GetRegistryKey(uint section, out IntPtr key);
      uint Save(bool machine, bool add, Guid extension, Guid app);
   }

   public class GPClass : IGroupPolicyObject
   {
      private const uint S_OK = 0;
      private const uint E_NOTIMPL = 0x80004001;

      public uint OpenDSGPO(string path, uint flags)
      {
         return S_OK;
      }

      public uint OpenLocalMachineGPO(uint flags)
      {
         return S_OK;
      }

      public uint GetRegistryKey(uint section, out IntPtr key)
      {
         key = IntPtr.Zero;
         return E_NOTIMPL;
      }

      public uint Save(bool machine, bool add, Guid extension, Guid app)
      {
         return S_OK;
      }
   }
}
