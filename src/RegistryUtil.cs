/*
 * Reads, writes, enumerates, creates and deletes registry keys and values under HKEY_LOCAL_MACHINE
 * by calling the Advapi32 registry functions through P/Invoke. Every public method takes a
 * Platforms argument: X64 adds KEY_WOW64_64KEY so the 64-bit registry view is used, and any other
 * value leaves the view to the process default. Each method opens its own handle with
 * RegOpenKeyEx, does one job, and closes the handle in a finally block, so no handle is shared
 * between calls. Public methods catch every exception and report failure as false, an empty list,
 * null or a MinValue sentinel. The typed getters share GetRegValue, which hands back unmanaged
 * memory they must free, and DeleteRegKey recurses through GetRegSubKeyNames.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace BRANELOR.Setup.LicenceManager {

    /// <summary>
    /// All members are static; apart from constants, the only state is the predefined root handle
    /// every method opens its keys under.
    /// </summary>
    public class RegistryUtil {
/// Fields
        static private UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002);

        /// <summary>
        /// The Reg* functions return these Win32 codes directly as their result, so each call is
        /// compared with ERROR_SUCCESS rather than checked through GetLastError.
        /// </summary>
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_ACCESS_DENIED = 5;
        public const int ERROR_INSUFFICIENT_BUFFER = 0x7a; // 122 Dec
        public const int ERROR_MORE_DATA = 0xea; // 234 Dec

        /// <summary>
        /// Character capacity of the name buffer that GetRegValueNames hands to RegEnumValue, reset
        /// before every call.
        /// </summary>
        public const int MAX_REG_VALUE_NAME_LEN = 32767;
/// End Fields

/// Embedded classes and enumerated types
        [Flags]
        enum RegistryAccess {
            /// <summary>
            /// Access mask bits passed as the REGSAM argument; methods build a mask from NONE,
            /// optionally OR in a view flag, then OR in the rights they need.
            /// </summary>
            NONE = 0,
            KEY_QUERY_VALUE = 0x1,
            KEY_SET_VALUE = 0x2,
            KEY_CREATE_SUB_KEY = 0x4,
            KEY_ENUMERATE_SUB_KEYS = 0x8,
            KEY_NOTIFY = 0x10,
            KEY_CREATE_LINK = 0x20,
            /// <summary>
            /// View selectors: 64KEY forces the 64-bit registry view, 32KEY the 32-bit view; RES is
            /// simply both bits together.
            /// </summary>
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200,
            KEY_WOW64_RES = 0x0300,
            DELETE = 0x10000,
            /// <summary>
            /// Composite masks: KEY_READ 0x20019 is 0x20000 plus NOTIFY 0x10, ENUMERATE_SUB_KEYS
            /// 0x8 and QUERY_VALUE 0x1; KEY_WRITE 0x20006 is 0x20000 plus CREATE_SUB_KEY 0x4 and
            /// SET_VALUE 0x2.
            /// </summary>
            KEY_READ = 0x20019,
            KEY_WRITE = 0x20006,
            KEY_ALL_ACCESS = 0xF003F,
        }

        /// <summary>
        /// Creation options for RegCreateKeyEx; CreateRegKey passes NonVolatile, so created keys
        /// persist after a restart.
        /// </summary>
        [Flags]
        public enum RegistryOptions : int {
            NonVolatile = 0x00000000,
            Volatile = 0x00000001,
            CreateLink = 0x00000002,
            BackupRestore = 0x00000004,
            OpenLink = 0x00000008,
        }

        /// <summary>
        /// Filled in by RegCreateKeyEx to say whether the key was new or already there.
        /// </summary>
        public enum RegistryDispositions : int {
            Unknown = 0x00000000,
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002,
        }
/// End Embedded classes and enumerated types

/// Imports
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegOpenKeyEx(UIntPtr key,
            [MarshalAs(UnmanagedType.LPStr)]
            string subKey, int options,
            RegistryAccess desiredAccess,
            out UIntPtr result);

        /// <summary>
        /// Opens the key if it exists, otherwise creates it together with any missing parent keys.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegCreateKeyEx(UIntPtr hKey, [MarshalAs(UnmanagedType.LPStr)] string subKey,
            int reserved,
            IntPtr keyClass,
            RegistryOptions options,
            RegistryAccess desiredAccess,
            IntPtr securityAttributes, out UIntPtr result, out RegistryDispositions disposition);

        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegCloseKey(UIntPtr key);

        /// <summary>
        /// The reserved argument must be 0; the access argument carries the WOW64 view flag that
        /// picks which view the key is deleted from.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegDeleteKeyEx(UIntPtr key, [MarshalAs(UnmanagedType.LPStr)] string subKey,
            RegistryAccess desiredAccess,
            int reserved);

        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegDeleteValue(UIntPtr key, [MarshalAs(UnmanagedType.LPStr)] string valueName);

        /// <summary>
        /// Only the sub-key count, longest sub-key name and value count are read by the callers;
        /// name lengths come back in characters without the terminating zero.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegQueryInfoKey(UIntPtr key, IntPtr keyClass,
            ref int keyClassSize,
            IntPtr reserved, out int numSubKeys,
            out int maxSubKeyNameLen,
            out int maxSubKeyClassSize, out int numValues,
            out int maxValueNameLen, out int maxValueLen,
            IntPtr securityDescriptor, IntPtr lastWriteTime);

        /// <summary>
        /// With IntPtr.Zero as the data pointer the call fills in only the type and the byte size,
        /// which is how existence and buffer size are probed.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegQueryValueEx(UIntPtr key, [MarshalAs(UnmanagedType.LPStr)] string valueName,
            int reserved, ref RegistryValueKind valueType, IntPtr value, ref int valueSize);

        /// <summary>
        /// keyNameLen is in/out: the buffer capacity on entry, the length of the name written on
        /// return.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegEnumKeyEx(UIntPtr key, int keyIndex, [MarshalAs(UnmanagedType.LPStr)] StringBuilder keyName,
            ref int keyNameLen, IntPtr reserved, IntPtr keyClass,
            ref int keyClassSize, IntPtr lastWriteTime);

        /// <summary>
        /// valueNameLen is in/out like keyNameLen in RegEnumKeyEx; passing IntPtr.Zero for the data
        /// skips reading the value itself.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegEnumValue(UIntPtr key, int valueIndex, 
            [MarshalAs(UnmanagedType.LPStr)]
            StringBuilder valueName,
            ref int valueNameLen, IntPtr reserved,
            ref RegistryValueKind valueType, IntPtr value, ref int valueSize);

        /// <summary>
        /// valueSize is the byte count of the data at value, including the terminating zero for
        /// strings.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern int RegSetValueEx(UIntPtr key, [MarshalAs(UnmanagedType.LPStr)] string valueName, IntPtr reserved,
            RegistryValueKind valueType, IntPtr value, int valueSize);
/// End Imports

/// Methods
        public static bool RegKeyExists(Platforms platform, string keyPath) {
            // Zero marks "not opened", so the finally block closes only a handle that RegOpenKeyEx
            // actually returned.
            UIntPtr hkey = UIntPtr.Zero;

            try {
                RegistryAccess desiredAccess = RegistryAccess.NONE;
				if (platform == Platforms.X64)
					desiredAccess |= RegistryAccess.KEY_WOW64_64KEY;
				desiredAccess |= RegistryAccess.KEY_READ;

                // A successful open counts as existence; any failure, a missing key or denied read
                // access alike, gives false.
                return (ERROR_SUCCESS == RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, desiredAccess, out hkey));
            } catch {
                return false;
            } finally {
                if (hkey != UIntPtr.Zero)
                    RegCloseKey(hkey);
            }
        }

        public static bool RegValueExists(Platforms platform, string keyPath, string valueName) {
            UIntPtr hkey = UIntPtr.Zero;

            try {
                RegistryAccess desiredAccess = RegistryAccess.NONE;
				if (platform == Platforms.X64)
					desiredAccess |= RegistryAccess.KEY_WOW64_64KEY;
				desiredAccess |= RegistryAccess.KEY_READ;

				int valueSize = 0;
                RegistryValueKind type = RegistryValueKind.Unknown;

                // The && short-circuits, so the value is queried only when the open succeeded and
                // hkey is valid.
                return ((RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, desiredAccess, out hkey) == ERROR_SUCCESS) &&
                    (ERROR_SUCCESS == RegQueryValueEx(hkey, valueName, 0, ref type, IntPtr.Zero, ref valueSize)));
            } catch {
                return false;
            } finally {
                if (hkey != UIntPtr.Zero)
                    RegCloseKey(hkey);
            }
        }

        /// <summary>
        /// Returns int.MinValue when the key or value is missing, the value is not REG_DWORD, or
        /// reading throws.
        /// </summary>
        public static int GetRegValueInt(Platforms platform, string keyPath, string valueName) {
			IntPtr pValue = IntPtr.Zero;
			RegistryValueKind type = RegistryValueKind.Unknown;

            try {
				pValue = GetRegValue(platform, keyPath, valueName, ref type);
                // Only a REG_DWORD is read: a QWORD or string stored under the same name gives
                // int.MinValue, not a conversion.
                if (type == RegistryValueKind.DWord)
					return Marshal.ReadInt32(pValue);
            } catch {
            } finally {
                // The buffer from GetRegValue is freed on every path, including the early return
                // above.
                if (IntPtr.Zero != pValue)
                    Marshal.FreeHGlobal(pValue);
            }

            return int.MinValue;
        }

        public static long GetRegValueLong(Platforms platform, string keyPath, string valueName) {
			IntPtr pValue = IntPtr.Zero;
			RegistryValueKind type = RegistryValueKind.Unknown;

            try {
				pValue = GetRegValue(platform, keyPath, valueName, ref type);
                // Only REG_QWORD is accepted; other kinds fall through to long.MinValue.
                if (type == RegistryValueKind.QWord)
                    return Marshal.ReadInt64(pValue);
            } catch {
            } finally {
                if (IntPtr.Zero != pValue)
                    Marshal.FreeHGlobal(pValue);
            }

            return long.MinValue;
        }

        public static string GetRegValueString(Platforms platform, string keyPath, string valueName) {
			IntPtr pValue = IntPtr.Zero;
			RegistryValueKind type = RegistryValueKind.Unknown;

            try {
				pValue = GetRegValue(platform, keyPath, valueName, ref type);
                // PtrToStringAnsi reads up to the first zero byte; any kind other than REG_SZ
                // yields null.
                if (type == RegistryValueKind.String)
                    return Marshal.PtrToStringAnsi(pValue);
            } catch {
            } finally {
                if (IntPtr.Zero != pValue)
                    Marshal.FreeHGlobal(pValue);
            }

            return null;
        }

		/// <summary>
		/// Two-step read: query the size with no buffer, allocate that many bytes, query again into
		/// the buffer. Returns IntPtr.Zero when the key or value is missing; otherwise the caller
		/// owns the memory and must FreeHGlobal it. type is set by the first query. No catch here,
		/// so exceptions reach the typed getters, which catch them.
		/// </summary>
		private static IntPtr GetRegValue(Platforms platform, string keyPath, string valueName, ref RegistryValueKind type) {
            UIntPtr hkey = UIntPtr.Zero;
            IntPtr pValue = IntPtr.Zero;
			
			try {
                RegistryAccess desiredAccess = RegistryAccess.NONE;
				if (platform == Platforms.X64)
					desiredAccess |= RegistryAccess.KEY_WOW64_64KEY;
				desiredAccess |= RegistryAccess.KEY_READ;

                if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, desiredAccess, out hkey) == ERROR_SUCCESS) {
                    int valueSize = 0;
                    // valueSize starts at 0 and comes back as the byte size of the data, e.g. 4
                    // for a DWORD.
                    if (RegQueryValueEx(hkey, valueName, 0, ref type, IntPtr.Zero, ref valueSize) == ERROR_SUCCESS) {
                        // value exists, get it
						pValue = Marshal.AllocHGlobal(valueSize);
                        // Same name and handle as the probe above, now filling the buffer of
                        // valueSize bytes.
                        RegQueryValueEx(hkey, valueName, 0, ref type, pValue, ref valueSize);
                    }
                }
            } finally {
                if (hkey != UIntPtr.Zero)
                    RegCloseKey(hkey);
			}

			return pValue;
		}
	
		/// <summary>
		/// The three public overloads box the value and name its kind, so the cast in the matching
		/// switch case below always fits the boxed type.
		/// </summary>
		public static bool SetRegValue(Platforms platform, string keyPath, string valueName, int value) {
			return SetRegValue(platform, keyPath, valueName, value, RegistryValueKind.DWord);
		}

		public static bool SetRegValue(Platforms platform, string keyPath, string valueName, long value) {
			return SetRegValue(platform, keyPath, valueName, value, RegistryValueKind.QWord);
		}

		public static bool SetRegValue(Platforms platform, string keyPath, string valueName, string value) {
			return SetRegValue(platform, keyPath, valueName, value, RegistryValueKind.String);
		}

		/// <summary>
		/// The key must already exist: RegOpenKeyEx does not create it, so a missing key returns
		/// false and CreateRegKey has to run first.
		/// </summary>
		static bool SetRegValue(Platforms platform, string keyPath, string valueName, object value, RegistryValueKind type) {
			UIntPtr hkey = UIntPtr.Zero;
			IntPtr ptr = IntPtr.Zero;
            
			try {
                RegistryAccess desiredAccess = RegistryAccess.NONE;
				if (platform == Platforms.X64)
					desiredAccess |= RegistryAccess.KEY_WOW64_64KEY;
				desiredAccess |= RegistryAccess.KEY_WRITE;

                if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, desiredAccess, out hkey) == ERROR_SUCCESS) {
					int valueSize = 0;

					switch (type) {
						case RegistryValueKind.String:
							// Copies the string into unmanaged memory as ANSI bytes with a
							// terminating zero; the loop after it then counts the bytes to pass as
							// the size.
							ptr = Marshal.StringToHGlobalAnsi((string)value);
							// Size in bytes of what StringToHGlobalAnsi wrote, whatever its encoding,
							// including the terminating zero: "abc" gives 4, "Grüße" in UTF-8 gives 8.
							while (Marshal.ReadByte(ptr, valueSize++) != 0) { }
							break;

						case RegistryValueKind.DWord:
							// Int32 marshals as 4 bytes, the REG_DWORD data size.
							valueSize = Marshal.SizeOf(typeof(System.Int32));
							ptr = Marshal.AllocHGlobal(valueSize);
							Marshal.WriteInt32(ptr, (int)value);
							break;

						case RegistryValueKind.QWord:
							// Int64 marshals as 8 bytes, the REG_QWORD data size.
							valueSize = Marshal.SizeOf(typeof(System.Int64));
							ptr = Marshal.AllocHGlobal(valueSize);
							Marshal.WriteInt64(ptr, (long)value);
							break;
					}

					// Returns true only when RegSetValueEx reports success; a failed open falls
					// through to false below.
					return (ERROR_SUCCESS == RegSetValueEx(hkey, valueName, IntPtr.Zero, type, ptr, valueSize));
                }
            } catch {
			} finally {
				if (hkey != UIntPtr.Zero)
					RegCloseKey(hkey);
				// The buffer is freed whether or not the write succeeded, after the key handle is
				// closed.
				if (ptr != IntPtr.Zero)
					Marshal.FreeHGlobal(ptr);
			}
			
			return false;
		}

        /// <summary>
        /// Returns the key's value names in enumeration order; an unopenable key or a failed
        /// RegQueryInfoKey gives an empty list.
        /// </summary>
        public static List<string> GetRegValueNames
			(Platforms platform, string keyPath)
		{
			UIntPtr hkey = UIntPtr.Zero;
			List<string> regValueNames = new List<string>();

			try {
				RegistryAccess desiredAccess = RegistryAccess.NONE;
				if (platform == Platforms.X64)
					desiredAccess |= RegistryAccess.KEY_WOW64_64KEY;
				desiredAccess |= RegistryAccess.KEY_READ;

                if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, desiredAccess, out hkey) == ERROR_SUCCESS)
                {
                    int keyClassSize = 0;
					int numSubKeys = 0, maxSubKeyLength = 0, maxSubKeyClassLength = 0;
                    int numValues = 0, maxValueNameLength = 0, maxValueLength = 0;
                    // numValues from this call sets the loop bound, so the count is fixed before
                    // enumeration begins.
                    if (RegQueryInfoKey(hkey, IntPtr.Zero, ref keyClassSize, IntPtr.Zero, out numSubKeys, out maxSubKeyLength,
                        out maxSubKeyClassLength, out numValues, out maxValueNameLength, out maxValueLength,
                        IntPtr.Zero, IntPtr.Zero) == ERROR_SUCCESS) {
                        // One StringBuilder is reused for every value name to avoid an allocation
                        // per iteration.
                        int valueNameLength = MAX_REG_VALUE_NAME_LEN;
                        StringBuilder valueName = new StringBuilder(valueNameLength);
                        RegistryValueKind type = RegistryValueKind.Unknown;
                        int valueSize = 0;
                        for (int ki = 0; ki < numValues; ki++) {
                            // Both the text and the length are reset each pass because
                            // RegEnumValue overwrote the length with the previous name's length.
                            valueName.Remove(0, valueName.Length);
                            valueNameLength = MAX_REG_VALUE_NAME_LEN;
                            if (RegEnumValue(hkey, ki, valueName, ref valueNameLength, IntPtr.Zero,
                                ref type, IntPtr.Zero, ref valueSize) == ERROR_SUCCESS) {
                                    string valName = valueName.ToString();
                                    // Duplicate names are skipped, so each name appears once; an
                                    // index whose RegEnumValue call fails is simply left out.
                                    if (!regValueNames.Contains(valName))
                                        regValueNames.Add(valName);
                            }
                        }
                    }
                }
            } catch {
            } finally {
                if (hkey != UIntPtr.Zero)
                    RegCloseKey(hkey);
            }

            return regValueNames;
        }

        /// <summary>
        /// Returns the names of the key's direct sub-keys, or an empty list when the key cannot be
        /// opened or queried; DeleteRegKey depends on the empty-list case.
        /// </summary>
        public static List<string> GetRegSubKeyNames
			(Platforms platform, string keyPath)
		{
			UIntPtr hkey = UIntPtr.Zero;
			List<string> regSubKeyNames = new List<string>();

			try {
                RegistryAccess desiredAccess = RegistryAccess.NONE;
				if (platform == Platforms.X64)
					desiredAccess |= RegistryAccess.KEY_WOW64_64KEY;
				desiredAccess |= RegistryAccess.KEY_READ;

                if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, desiredAccess, out hkey) == ERROR_SUCCESS) {
                    int keyClassSize = 0;
            		int numSubKeys = 0, numValues = 0,  maxSubKeyLength = 0, maxSubKeyClassLength = 0;
            		int maxValueNameLength = 0, maxValueLength = 0;
                    if (RegQueryInfoKey(hkey, IntPtr.Zero, ref keyClassSize, IntPtr.Zero, out numSubKeys, out maxSubKeyLength,
                        out maxSubKeyClassLength, out numValues, out maxValueNameLength, out maxValueLength,
                        IntPtr.Zero, IntPtr.Zero) == ERROR_SUCCESS) {
                        // The longest name excludes the terminating zero, so one character is
                        // added: a longest sub-key of 12 characters gives a capacity of 13.
                        int subKeyNameLength = maxSubKeyLength + 1;
                        StringBuilder subKeyName = new StringBuilder(subKeyNameLength);
                        for (int ki = 0; ki < numSubKeys; ki++) {
                            subKeyName.Remove(0, subKeyName.Length);
                            // Reset each pass because RegEnumKeyEx writes back the length of the
                            // name it just returned.
                            subKeyNameLength = maxSubKeyLength + 1;
                            if (RegEnumKeyEx(hkey, ki, subKeyName, ref subKeyNameLength, IntPtr.Zero,
                                IntPtr.Zero, ref keyClassSize, IntPtr.Zero) == ERROR_SUCCESS) {
                                    string subKeyString = subKeyName.ToString();
                                    if (!regSubKeyNames.Contains(subKeyString))
                                        regSubKeyNames.Add(subKeyString);
                            }
                        }
                    }
                }
            } catch {
            } finally {
                if (hkey != UIntPtr.Zero)
                    RegCloseKey(hkey);
            }

            return regSubKeyNames;
        }
		
        /// <summary>
        /// Returns true whether the key was newly created or already existed; parent keys in
        /// keyPath are created as needed.
        /// </summary>
        public static bool CreateRegKey(Platforms platform, string keyPath) {
            UIntPtr rootKey = UIntPtr.Zero, regKey = UIntPtr.Zero;
            
			try {
                RegistryAccess desiredAccess = RegistryAccess.NONE;
				if (platform == Platforms.X64)
					desiredAccess |= RegistryAccess.KEY_WOW64_64KEY;
				desiredAccess |= RegistryAccess.KEY_WRITE;

                // An empty sub-key path opens a fresh handle to HKEY_LOCAL_MACHINE itself with the
                // chosen view and write rights, used as the parent for RegCreateKeyEx.
                if (RegOpenKeyEx(HKEY_LOCAL_MACHINE, "", 0, desiredAccess, out rootKey) == ERROR_SUCCESS) {
					RegistryDispositions disposition = RegistryDispositions.Unknown;
                    
                    // For keyPath "Software\\A\\B" with neither A nor B present, both are created
                    // in one call; the disposition returned is not read.
                    int errorCode = RegCreateKeyEx(rootKey, keyPath, 0, IntPtr.Zero, RegistryOptions.NonVolatile,
                        desiredAccess, IntPtr.Zero, out regKey, out disposition);

					return (ERROR_SUCCESS == errorCode);
                }
            } catch {
            } finally {
                // Both the root handle and the new key's handle are closed here, so no handle
                // outlives the call.
                if (rootKey != UIntPtr.Zero)
                    RegCloseKey(rootKey);
                if (regKey != UIntPtr.Zero)
                    RegCloseKey(regKey);
            }

            return false;
        }

        /// <summary>
        /// Deletes the key and everything beneath it, children first, since a key that still has
        /// sub-keys is not deleted by RegDeleteKeyEx.
        /// </summary>
        public static bool DeleteRegKey(Platforms platform, string keyPath) {
            bool bSuccess = true;

            // have to delete all subkeys first
            List<string> regSubKeyNames = GetRegSubKeyNames(platform, keyPath);
            foreach (string indivRegSubKeyName in regSubKeyNames)
                bSuccess &= DeleteRegKey(platform, string.Format("{0}\\{1}", keyPath, indivRegSubKeyName));
            if (!bSuccess)
                return false;

            RegistryAccess desiredAccess = RegistryAccess.NONE;
            if (platform == Platforms.X64)
                desiredAccess |= RegistryAccess.KEY_WOW64_64KEY;
            // DELETE is the right needed to remove the key; the same mask is passed to
            // RegDeleteKeyEx so the deletion uses the same registry view as the open.
            desiredAccess |= RegistryAccess.KEY_SET_VALUE | RegistryAccess.DELETE;
            
            UIntPtr hkey = UIntPtr.Zero;
			try {
                // keyPath is relative to the HKLM handle opened with an empty path; a missing key
                // makes RegDeleteKeyEx fail and the method return false.
                bSuccess = (RegOpenKeyEx(HKEY_LOCAL_MACHINE, "", 0, desiredAccess, out hkey) == ERROR_SUCCESS) &&
                    (ERROR_SUCCESS == RegDeleteKeyEx(hkey, keyPath, desiredAccess, 0));
            } catch { }
			finally {
				if (hkey != UIntPtr.Zero)
					RegCloseKey(hkey);
			}

			return bSuccess;
        }

        /// <summary>
        /// Returns true only when the key opens with set-value and delete rights and the named
        /// value is removed; a missing key or value gives false.
        /// </summary>
        public static bool DeleteRegValue(Platforms platform, string keyPath, string valueName) {
            RegistryAccess desiredAccess = RegistryAccess.NONE;
			if (platform == Platforms.X64)
				desiredAccess |= RegistryAccess.KEY_WOW64_64KEY;
			desiredAccess |= RegistryAccess.KEY_SET_VALUE | RegistryAccess.DELETE;

            UIntPtr hkey = UIntPtr.Zero;

			try {
                if ((RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, desiredAccess, out hkey) == ERROR_SUCCESS) &&
                    (ERROR_SUCCESS == RegDeleteValue(hkey, valueName)))
					return true;
			} catch {
			} finally {
				if (hkey != UIntPtr.Zero)
					RegCloseKey(hkey);
			}

			return false;
        }
/// End Methods
    }
}
