using System;
using System.Collections.Generic;
using System.Threading;			      // Reqd for Thread.CurrentThread.CurrentCulture
using System.Globalization;	      // Reqd for CultureInfo class
using System.Collections;           // Reqd for SortedList classes
using EvteTo.Vim.Client.Common.Localization;

namespace VpxClientCommon.Localization
{
    /// <summary>
    /// Forwards to EvteTo.Vim.Client.Common.Localization.I18N, and adds conversion and flattening
    /// of server messages.
    /// </summary>
    public static class I18N
    {
        public const string VIC_HELP_FOLDER = "VIC55";

        public static CultureInfo GetLocale()
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.GetLocale();
        }

        public static void ReInit()
        {
            EvteTo.Vim.Client.Common.Localization.I18N.ReInit();
        }

        public static String GetServerLocale()
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.GetServerLocale();
        }

        public static String ConvertANSIToUCS2(String utf8Str)
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.ConvertANSIToUCS2(utf8Str);
        }

        public static String ConvertUTF8ToUCS2(String utf8Str)
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.ConvertUTF8ToUCS2(utf8Str);
        }

        public static String ConvertUCS2ToUTF8(String ucs2Str)
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.ConvertUCS2ToUTF8(ucs2Str);
        }

        public static DateTimeFormatInfo GetDTFormat()
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.GetDTFormat();
        }

        public static String GetDayName(DayOfWeek dayOfWeek)
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.GetDayName(dayOfWeek);
        }

        /// <summary>
        /// This method returns the timezone in a sorted list.
        /// </summary>
        /// <returns>
        /// <list>
        /// each line of the returned list has the format of the following
        /// \t\t<timezone key> = <timezone value>
        /// </list>
        /// e.g.
        ///     key = (GMT-07:00) Arizona
        ///     value = America/Creston
        /// </returns>
        public static SortedList GetTimeZones()
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.GetTimeZones();
        }

        public static String FindLocalizedFilePath(String fileName, String dllPath)
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.FindLocalizedFilePath(fileName, dllPath);
        }

        public static String FindLocalizedDir(String fileName, String dllPath)
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.FindLocalizedDir(fileName, dllPath);
        }

        public static bool IsEnglishText(String strTxt)
        {
            return EvteTo.Vim.Client.Common.Localization.I18N.IsEnglishText(strTxt);
        }

        //Func: VM MessageArray to Localizable MessageArray
        public static Vmomi.LocalizableMessageArray VMMessageToLocalizableMessage(Vmomi.Vm.MessageArray src)
        {
            if (src == null || src.Count == 0)
            {
                // Vm.MessageArray is a typedef of LocalizableMessageArray, so just return a new one
                return new Vmomi.LocalizableMessageArray();
            }

            Vmomi.LocalizableMessageArray newArray = new Vmomi.LocalizableMessageArray(src.Count);
            foreach (Vmomi.Vm.Message m in src)
            {
                Vmomi.LocalizableMessage msg = Vmomi.LocalizableMessage.NewInstance();
                // In Vm.Message, Argument is a VmomiAnyArray, while in LocalizableMessage, 
                // Arg is KeyAnyArray. No method exits for converting the two directly.
                if (m.Argument != null)
                {
                    for (int i = 0; i < m.Argument.Count; i++)
                    {
                        // Even though the MethodFault.MessageArg.key doesn't start with '$', 
                        // "1" for instance, it's still replaced with its value in CatelogManager 
                        // localizedMessageFor, '$' is concatenated in front of the message key.  
                        Vmomi.KeyAnyValue keyValue = new Vmomi.KeyAnyValue();
                        // Nove that the start index of arguments in Vmomi.Vm.Message is zero... 
                        keyValue.Key = (i + 1).ToString(CultureInfo.InvariantCulture);
                        keyValue.Value = m.Argument[i];
                        msg.Arg.Append(keyValue);
                    }
                }
                // Id becomes the catalog key, and Text is kept as the fallback message when the
                // key is unknown.
                msg.Key = m.Id;
                msg.Message = m.Text;

                newArray.Append(msg);
            }
            return newArray;
        }

        // Method: FlattenLocalizableMessageArray
        // Description: For the given LocalizableMessage, get a list of formatted and 
        // localized messages
        public static String[] FlattenLocalizableMessageArray(Vmomi.LocalizableMessageArray messages, VirtualInfrastructure.CatalogManager catalog)
        {
            // Returns an empty array, never null, for null or empty input. Otherwise the result
            // has one string per message, in the same order.
            if (messages == null || messages.Count == 0)
            {
                return new String[0];
            }

            VirtualInfrastructure.CatalogManager2 catalog2 = catalog as VirtualInfrastructure.CatalogManager2;
            String[] ret = new String[messages.Count];
            // CatalogManager2 can test for a key first, so unknown keys fall back to the message's
            // own text without a failed lookup.
            if (catalog2 != null)
            {
                for(int i = 0; i < ret.Length; ++i)
                {
                    Vmomi.LocalizableMessage message = messages[i];
                    String msg = catalog2.HasKey(message.Key) 
                        ? catalog2.LocalizedMessageFor(message.Key, message.Arg) 
                        : message.Message;
                    ret[i] = msg;
                }
            }
            else
            {
                for(int i = 0; i < ret.Length; ++i)
                {
                    Vmomi.LocalizableMessage message = messages[i];
                    String msg = catalog.LocalizedMessageFor(message.Key, message.Arg);
                    // Catalog might return something like "XXX Common-localizedException" when lookup fail, 
                    // in which case we return the de-localized message part.
                    if (msg.StartsWith("XXX ", StringComparison.Ordinal) && msg.StartsWith("XXX " + message.Key, StringComparison.Ordinal))
                    {
                        msg = message.Message;
                    }
                    ret[i] = msg;
                }
            }
            return ret;
        }
    } // End of class
}
