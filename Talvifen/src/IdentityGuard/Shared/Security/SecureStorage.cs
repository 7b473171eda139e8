/*
 * Protects and unprotects byte arrays through CoreDll's CryptProtectData and CryptUnprotectData.
 * Each call copies the managed input and entropy into unmanaged DataBlob buffers and frees those
 * buffers in finally. It then copies the API's output blob into a new array and frees that blob.
 * The single-argument overloads pass the fixed IV array as entropy, so data can be read back only
 * with the same entropy it was protected with. Null entropy becomes an empty array, and API
 * failures throw an Exception carrying the Win32 error message.
 */
using System;
using System.Runtime.InteropServices;
using Talvifen.IdentityGuard.Shared.Unmanaged;

namespace Talvifen.IdentityGuard.Shared.Security
{
    public static class SecureStorage
    {
        /// <summary>
        /// UI_FORBIDDEN keeps the API from showing any prompt, and LOCAL_MACHINE ties the
        /// protection to the machine rather than to the current user.
        /// </summary>
        private const int CRYPTPROTECT_UI_FORBIDDEN = 0x1;
        private const int CRYPTPROTECT_LOCAL_MACHINE = 0x4;
        private const int DW_FLAGS = CRYPTPROTECT_UI_FORBIDDEN | CRYPTPROTECT_LOCAL_MACHINE;

        /// <summary>
        /// Default entropy for the one-argument overloads; Encrypt and Decrypt must agree on it.
        /// </summary>
        private static readonly byte[] IV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static byte[] Encrypt(byte[] data)
        {
            return Encrypt(data, IV);
        }

        /// <summary>
        /// A null data array throws NullReferenceException at data.Length before anything is
        /// allocated.
        /// </summary>
        public static byte[] Encrypt(byte[] data, byte[] entropy)
        {
            DataBlob plainTextBlob = new DataBlob();
            DataBlob cypherTextBlob = new DataBlob();
            DataBlob entropyBlob = new DataBlob();

            try
            {
                int cbPlainData = data.Length;
                // This unmanaged copy of the input is freed in finally whether or not the call
                // succeeds.
                plainTextBlob.pbData = Marshal.AllocHGlobal(cbPlainData);

                if (IntPtr.Zero == plainTextBlob.pbData)
                {
                    throw new Exception("Unable to allocate plaintext buffer.");
                }

                plainTextBlob.cbData = cbPlainData;
                Marshal.Copy(data, 0, plainTextBlob.pbData, cbPlainData);

                // Null entropy is swapped for an empty array, so the blob code below always has a
                // length to use.
                if (entropy == null)
                {
                    entropy = new byte[0];
                }

                // create the entropy blob
                int cbEntropyData = entropy.Length;
                entropyBlob.pbData = Marshal.AllocHGlobal(entropy.Length);

                if (IntPtr.Zero == entropyBlob.pbData)
                {
                    throw new Exception("Unable to allocate entropy data buffer.");
                }

                Marshal.Copy(entropy, 0, entropyBlob.pbData, cbEntropyData);

                entropyBlob.cbData = cbEntropyData;

                // String.Empty is passed as the data description.
                var bRet = CoreDll.CryptProtectData(
                    ref plainTextBlob,
                    String.Empty,
                    ref entropyBlob,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    DW_FLAGS,
                    ref cypherTextBlob);

                // On failure the exception message is built from the last Win32 error code.
                if (!bRet)
                {
                    throw new Exception(CoreDll.GetErrorMessage(Marshal.GetLastWin32Error()));
                }
            }
            finally
            {
                // pbData stays IntPtr.Zero for a blob that was never allocated, so this frees only
                // what the try block obtained.
                if (IntPtr.Zero != plainTextBlob.pbData)
                {
                    Marshal.FreeHGlobal(plainTextBlob.pbData);
                }

                if (IntPtr.Zero != entropyBlob.pbData)
                {
                    Marshal.FreeHGlobal(entropyBlob.pbData);
                }
            }

            // This is reached only after a successful call; the API allocated the output buffer,
            // and it is freed here once its cbData bytes are copied out.
            byte[] encrypted = new byte[cypherTextBlob.cbData];
            Marshal.Copy(cypherTextBlob.pbData, encrypted, 0, cypherTextBlob.cbData);
            Marshal.FreeHGlobal(cypherTextBlob.pbData);

            return encrypted;
        }

        public static byte[] Decrypt(byte[] encrypted)
        {
            return Decrypt(encrypted, IV);
        }

        /// <summary>
        /// Mirrors Encrypt with the roles of the blobs swapped; if the entropy differs from the
        /// bytes used when protecting, the call fails and throws.
        /// </summary>
        public static byte[] Decrypt(byte[] encrypted, byte[] entropy)
        {
            DataBlob plainTextBlob = new DataBlob();
            DataBlob cypherTextBlob = new DataBlob();
            DataBlob entropyBlob = new DataBlob();

            try
            {
                int cbCypherData = encrypted.Length;
                cypherTextBlob.pbData = Marshal.AllocHGlobal(cbCypherData);

                if (IntPtr.Zero == cypherTextBlob.pbData)
                {
                    throw new Exception("Unable to allocate buffer.");
                }

                cypherTextBlob.cbData = cbCypherData;
                Marshal.Copy(encrypted, 0, cypherTextBlob.pbData, cypherTextBlob.cbData);

                entropyBlob = new DataBlob();

                if (entropy == null)
                {
                    entropy = new byte[0];
                }

                int cbEntropyData = entropy.Length;
                entropyBlob.pbData = Marshal.AllocHGlobal(cbEntropyData);

                if (IntPtr.Zero == entropyBlob.pbData)
                {
                    throw new Exception("Unable to allocate entropy buffer.");
                }

                entropyBlob.cbData = cbEntropyData;
                Marshal.Copy(entropy, 0, entropyBlob.pbData, cbEntropyData);

                bool bRet = CoreDll.CryptUnprotectData(
                    ref cypherTextBlob,
                    null,
                    ref entropyBlob,
                    IntPtr.Zero,
                    IntPtr.Zero,
                    DW_FLAGS,
                    ref plainTextBlob);

                if (!bRet)
                {
                    throw new Exception(CoreDll.GetErrorMessage(Marshal.GetLastWin32Error()));
                }
            }
            finally
            {
                if (IntPtr.Zero != cypherTextBlob.pbData)
                {
                    Marshal.FreeHGlobal(cypherTextBlob.pbData);
                }

                if (IntPtr.Zero != entropyBlob.pbData)
                {
                    Marshal.FreeHGlobal(entropyBlob.pbData);
                }
            }

            // The plaintext length comes from the blob the API filled, not from the input size.
            byte[] decypheredText = new byte[plainTextBlob.cbData];
            Marshal.Copy(plainTextBlob.pbData, decypheredText, 0, plainTextBlob.cbData);
            Marshal.FreeHGlobal(plainTextBlob.pbData);

            return decypheredText;
        }

        /// <summary>
        /// Sequential layout keeps the count-then-pointer field order the native blob structure
        /// expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DataBlob
        {
            public int cbData;
            public IntPtr pbData;
        };
    }
}
