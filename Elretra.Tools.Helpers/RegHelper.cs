/*
 * Reads product settings from keys under Software\Elretra\PCmover in the 32-bit LocalMachine view
 * and in CurrentUser, returning null where a key or value cannot be read. GetBrandNames ties the
 * helpers together. It reads the install directory and IDs from the LocalMachine Install key, and
 * only when the process runs from that directory does it look in the Reg key, CurrentUser first
 * and then LocalMachine. A brand is accepted only when both brand names are present and the stored
 * IDs match the installation's; otherwise the default names remain.
 */
using System;
using Microsoft.Win32;
using System.Security.Permissions;
using Elretra.Tools.Helpers;

namespace Elretra.Tools.Helpers
{
	/// <summary>
	/// Class implementing registry helpers.
	/// </summary>
    public class RegHelper
    {
        public const string PcmoverInstall_Key = "Install";
        public const string PcmoverReg_Key = "Reg";
        public const string PcmoverInstall_InstallDirectory_Value = "InstallDirectory";
        public const string PcmoverInstall_ProductID_Value = "ProductID";
        public const string PcmoverInstall_UpgradeableID_Value = "UpgradeableID";
        public const string PcmoverReg_Brand_Value = "Brand";
        public const string PcmoverReg_BrandUi_Value = "BrandUi";
        public const string PcmoverReg_BrandProductID_Value = "BrandProductID";
        public const string PcmoverReg_BrandUpgradeableID_Value = "BrandUpgradeableID";

        /// <summary>
        /// Yields null for a null key or a missing value. A non-string value comes back through
        /// ToString, and the read runs inside CodeHelper.trycatch.
        /// </summary>
        public static string GetStringValue(RegistryKey regKey, string valueName)
		{
			string sVal = null;
			CodeHelper.trycatch(() => {sVal = regKey?.GetValue(valueName)?.ToString();});
			return sVal;
		}
		
		/// <summary>
		/// Treats null and empty as equal, so a stored "" matches a null val2. Any other comparison
		/// is ordinal and case-sensitive, and a non-empty stored value never matches null.
		/// </summary>
		public static bool ValueMatches(RegistryKey key, string valueName, string val2)
		{
			var val1 = GetStringValue(key, valueName);
			if (String.IsNullOrEmpty(val1))
				return String.IsNullOrEmpty(val2);
			return val1.Equals(val2);
		}

		public static string GetPcmoverKeyPath(string key)
		{
            return $@"Software\Elretra\PCmover\{key}";
        }
		
		/// <summary>
		/// Uses the 32-bit registry view, so a 64-bit process reads the same location as a 32-bit
		/// one. Returns null when the key is missing or opening it throws, and the caller owns and
		/// must dispose the returned key.
		/// </summary>
		public static RegistryKey OpenPcmoverLmKey(string key, bool writable = false)
		{
			try
			{
                // The subkey is a separate handle, so it stays usable after the base key is
                // disposed.
                using (var lmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    return lmKey.OpenSubKey(GetPcmoverKeyPath(key), writable);
			}
			catch {}
			return null;
		}
		
		/// <summary>
		/// Same as OpenPcmoverLmKey but under CurrentUser, which has no view selection; returns
		/// null on a missing key or an exception.
		/// </summary>
		public static RegistryKey OpenPcmoverCuKey(string key, bool writable = false)
		{
			try
			{
                using (var cuKey = Registry.CurrentUser)
                    return cuKey.OpenSubKey(GetPcmoverKeyPath(key), writable);
			}
			catch {}
			return null;
		}
		
		public static string GetPcmoverLmStringValue(string keyName, string valueName)
		{
			string sVal = null;
            CodeHelper.trycatch(() => {
                using (var key = OpenPcmoverLmKey(keyName, false))
                    sVal = GetStringValue(key, valueName);
			});
			return sVal;
		}
		
		public static string GetPcmoverCuStringValue(string keyName, string valueName)
		{
			string sVal = null;
            CodeHelper.trycatch(() => {
                using (var key = OpenPcmoverCuKey(keyName, false))
                    sVal = GetStringValue(key, valueName);
			});
			return sVal;
		}
		
		/// <summary>
		/// A missing Install key gives null for all three values, because using accepts null and
		/// GetStringValue tolerates a null key.
		/// </summary>
		public static void GetBrandVersionValues(out string installDirectory, out string productId, out string upgradeableId)
		{
            using (var instKey = OpenPcmoverLmKey(PcmoverInstall_Key, false))
            {
                installDirectory = GetStringValue(instKey, PcmoverInstall_InstallDirectory_Value);
                productId = GetStringValue(instKey, PcmoverInstall_ProductID_Value);
                upgradeableId = GetStringValue(instKey, PcmoverInstall_UpgradeableID_Value);
            }
		}
		
		public static void GetBrandNames(out string brandName, out string brandUiName)
		{
            brandName = "PcmBrand";
            brandUiName = "PcmBrandUi";
			GetBrandVersionValues(out string installDirectory, out string productId, out string upgradeableId);
            // The comparison ignores case and a trailing backslash, so "C:\App\" equals "C:\app".
            // A null installDirectory never compares equal, which keeps the defaults.
            if (String.Compare(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\'), installDirectory?.TrimEnd('\\'), StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				// CurrentUser wins; LocalMachine is consulted only when CurrentUser yields no
				// brand.
				GetBrandValues(OpenPcmoverCuKey(PcmoverReg_Key, false), productId, upgradeableId, out string tbn, out string tbun);
				if (String.IsNullOrEmpty(tbn))
					GetBrandValues(OpenPcmoverLmKey(PcmoverReg_Key, false), productId, upgradeableId, out tbn, out tbun);
                // GetBrandValues sets both names or neither, so brandUiName is never replaced
                // without brandName.
                if (!string.IsNullOrEmpty(tbn))
                {
                    brandName = tbn;
                    brandUiName = tbun;
                }
            }
        }
		
		/// <summary>
		/// Closes the key it is given, so callers pass a freshly opened key and do not use it
		/// afterwards.
		/// </summary>
		private static void GetBrandValues(RegistryKey key, 
								string productId, string upgradeableId,
								out string brandValue, out string brandUiValue)
		{
            brandValue = null;
            brandUiValue = null;
            if (key != null)
            {
                var tb = GetStringValue(key, RegHelper.PcmoverReg_Brand_Value);
                if (!string.IsNullOrEmpty(tb))
                {
                    var tbu = GetStringValue(key, RegHelper.PcmoverReg_BrandUi_Value);
                    if (!string.IsNullOrEmpty(tbu))
                    {
                        // For example, a productId of null matches a missing BrandProductID, while
                        // an installation ID "X" against a stored "Y" rejects the brand.
                        if (ValueMatches(key, PcmoverReg_BrandProductID_Value, productId))
                        {
                            if (ValueMatches(key, PcmoverReg_BrandUpgradeableID_Value, upgradeableId))
                            {
                                brandValue = tb;
                                brandUiValue = tbu;
                            }
                        }
                    }
                }
                key.Close();
            }
        }
	}
}
