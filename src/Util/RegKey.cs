/*
 * Reads and writes per-user client settings in the current user's registry hive, under a fixed
 * preferences key and its UI subkey, and also under keys the caller names. Values are stored as
 * strings, and the integer helpers convert through Int32 text, so a null integer is written as an
 * empty string and read back as null. Every helper opens a key, acts once and closes it, so no
 * registry handle is shared between calls. Save and remove paths create missing keys, while read
 * paths leave the ref argument unchanged when a key is missing.
 */
using System;
using Microsoft.Win32;

namespace VpxClientCommon.Util
{
   public class RegKey
   {
      public class ClientKeys
      {
            /// <summary>
            /// Value name behind CmdTimeout in the preferences key.
            /// </summary>
            private const string CMD_TIMEOUT = "CLIENT_CMD_TIMEOUT";
            private const string BUILD_NUMBER = "BuildNumber";

            public static System.String Preferences
               = @"Software\EvteTo\EvteTo Infrastructure Client\Preferences";

            /// <summary>
            /// Built from Preferences during type initialization, which works because Preferences
            /// is declared first. The UI helpers reach the same location by opening Preferences and
            /// then its UI subkey.
            /// </summary>
            public static System.String PREFERENCES_UI = Preferences + @"\UI";
            public static System.String PREFERENCES_UI_SAVEDRESPONSES = PREFERENCES_UI + @"\SavedDialogResponses";
            private static System.String HKLM_CLIENT_INFO = @"Software\EvteTo, Inc.\EvteTo Virtual Infrastructure Client\2.5";

            public static System.String SHOW_SVI_OBJECTS_KEY = "ShowSVIObjects";
         
         /// <summary>
         /// Null when the value is absent, empty or not an integer. Setting null stores an empty
         /// string, so a later read yields null again.
         /// </summary>
         public static System.Nullable<System.Int32> CmdTimeout
         {
            get { return GetPreferencesIntProp(CMD_TIMEOUT); }
            set { SavePreferencesIntProp(CMD_TIMEOUT, value); }
         }

         private static RegistryKey LocalMachineInfo
         {
            get
            {
               return Registry.LocalMachine.OpenSubKey(HKLM_CLIENT_INFO, false);
            }
         }

      }

      /// <summary>
      /// These settings must be stored in the .NET Registry, not the VI Registry.NET.
      /// </summary>
      public static void SaveProp(System.String keyName, System.String propName, System.Object val)
      {
         // CreateSubKey opens the key writable, or creates it with any missing parents, so the
         // first save to a new key succeeds.
         RegistryKey rk = Registry.CurrentUser.CreateSubKey(keyName);
         if (rk != null)
         {
            rk.SetValue(propName, val);
            rk.Close();
         }
      }

      public static void SaveUIProp(System.String name, System.String val)
      {
         RegistryKey rkTemp = Registry.CurrentUser.CreateSubKey(ClientKeys.Preferences);
         if (rkTemp != null)
         {
            RegistryKey rk = rkTemp.CreateSubKey("UI");
            if (rk != null)
            {
               rk.SetValue(name, val);
               rk.Close();
            }
            rkTemp.Close();
         }
      }

      /// <summary>
      /// These settings must be stored in the .NET Registry, not the VI Registry.NET
			/// </summary>
      public static void GetProp(System.String keyName, System.String propName, ref Object val)
      {
         // If the key is missing, val keeps what the caller put in it, so that value acts as the
         // default.
         RegistryKey rk = Registry.CurrentUser.OpenSubKey(keyName);
         if (rk != null)
         {
            val = rk.GetValue(propName);
            rk.Close();
         }
      }

      public static void GetUIProp(System.String name, ref System.String val)
      {
         RegistryKey rkTemp = Registry.CurrentUser.OpenSubKey(ClientKeys.Preferences);
         if (rkTemp != null)
         {
            RegistryKey rk = rkTemp.OpenSubKey("UI");
            if (rk != null)
            {
               // Absent values set val to null. A stored value that is not a string makes the cast
               // throw InvalidCastException.
               val = (String)rk.GetValue(name);
               rk.Close();
            }
            rkTemp.Close();
         }
      }

      public static void SavePreferencesProp(string name, string val)
      {
         RegistryKey rk = Registry.CurrentUser.CreateSubKey(ClientKeys.Preferences);
         if (rk != null)
         {
            // Null is replaced with an empty string because RegistryKey.SetValue rejects a null
            // value.
            if (val == null)
               val = string.Empty;
            rk.SetValue(name, val);
            rk.Close();
         }
      }

      public static void GetPreferencesProp(System.String name, ref System.String val)
      {
         RegistryKey rk = Registry.CurrentUser.OpenSubKey(ClientKeys.Preferences);
         if (rk != null)
         {
            val = (String)rk.GetValue(name);
            rk.Close();
         }
      }



      public static void RemoveUIProp(System.String name)
      {
         // CreateSubKey rather than OpenSubKey yields a writable key for DeleteValue, and it also
         // creates the key if it is missing.
         RegistryKey rkTemp = Registry.CurrentUser.CreateSubKey(ClientKeys.Preferences);
         if (rkTemp != null)
         {
            RegistryKey rk = rkTemp.CreateSubKey("UI");
            if (rk != null)
            {
               // Deletes the value of this name; a missing value is ignored because
               // throwOnMissingValue is false.
               rk.DeleteValue(name, false);
               rk.Close();
            }
            rkTemp.Close();
         }
      }

      public static void RemoveProp(System.String keyName, System.String propName)
      {
         RegistryKey rk = Registry.CurrentUser.CreateSubKey(keyName);
         if (rk != null)
         {
            rk.DeleteValue(propName, false);
            rk.Close();
         }
      }

      public static Nullable<Int32> GetPreferencesIntProp(string name)
      {
         string val = null;
         GetPreferencesProp(name, ref val);

         Int32 i;
         // For example, a stored "30" returns 30, while "", "abc" or a missing value returns null.
         if (val != null && Int32.TryParse(val, out i))
         {
            return new Nullable<Int32>(i);
         }

         return null;
      }

      public static void SavePreferencesIntProp(string name, Nullable<Int32> value)
      {
         if (value.HasValue == false)
         {
            SavePreferencesProp(name, string.Empty);
         }
         else
         {
            // For a nullable with a value, ToString gives the integer's text, so 45 is stored as
            // "45".
            SavePreferencesProp(name, value.ToString());
         }
      }

      public static Nullable<Int32> GetUIIntProp(string name)
      {
         string val = null;
         GetUIProp(name, ref val);

         Int32 i;
         // Same conversion as GetPreferencesIntProp, but reading from the UI subkey. The empty
         // check gives the result TryParse would give anyway.
         if (string.IsNullOrEmpty(val) == false && Int32.TryParse(val, out i) == true)
         {
            return new Nullable<Int32>(i);
         }

         return null;
      }

      public static void SaveUIIntProp(string name, Nullable<Int32> value)
      {
         if (value.HasValue == false)
         {
            SaveUIProp(name, string.Empty);
         }
         else
         {
            SaveUIProp(name, value.ToString());
         }
      }
   }
}
