/*
 * Custom marshaler for P/Invoke strings: the runtime gets the one instance through GetInstance,
 * turns each managed string into an unmanaged UTF-8 buffer and later passes that buffer to
 * CleanUpNativeData.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Pelvevel.Messaging.RecallService
{
    /// <summary>
    /// Passes a string to native code as NUL-terminated UTF-8
    /// </summary>
    class UTF8Marshaler : ICustomMarshaler
    {
        private static readonly UTF8Marshaler _instance = new UTF8Marshaler();

        /// <summary>
        /// The cookie is ignored; the marshaler keeps no per-call state, so one shared instance
        /// serves every call.
        /// </summary>
        public static ICustomMarshaler GetInstance(String cookie)
        {
            return _instance;
        }

        public IntPtr MarshalManagedToNative(Object managedObj)
        {
            if (managedObj == null)
            {
                return IntPtr.Zero;
            }
            byte[] bytes = Encoding.UTF8.GetBytes((String)managedObj);
            // One extra byte holds the terminating NUL: "é" encodes as 2 bytes, so 3 are allocated
            // and byte 2 is set to 0.
            IntPtr pNativeData = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, pNativeData, bytes.Length);
            Marshal.WriteByte(pNativeData, bytes.Length, 0);
            return pNativeData;
        }

        public Object MarshalNativeToManaged(IntPtr pNativeData)
        {
            int length = 0;
            while (Marshal.ReadByte(pNativeData, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(pNativeData, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            Marshal.FreeHGlobal(pNativeData);
        }

        public void CleanUpManagedData(Object managedObj)
        {
        }

        public int GetNativeDataSize()
        {
            // -1 tells the runtime that the native size is not fixed.
            return -1;
        }
    }
}
