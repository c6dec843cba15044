// Stand-in for the client program (VpxClient.Common): the globals the host sets up for the
// library. The application records and raises the navigation it is asked for, the help service
// manager hands out the services registered with it, and the enum translator makes display text
// from server enum keys.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using VirtualInfrastructure;

namespace VpxClient.Common
{
   public static class Globals
   {
      private static ClientApp sTheApp = new ClientApp();
      private static readonly HelpServiceManager sHelpServiceManager = new HelpServiceManager();
      private static EnumTranslator sTheEnumTranslator = new EnumTranslator();

      /// <summary>The running application; the host may replace it, or set it to null.</summary>
      public static ClientApp TheApp
      {
         get { return sTheApp; }
         set { sTheApp = value; }
      }

      /// <summary>The application's main inventory tree, set by the host (null until then).</summary>
      public static Control TheNavView { get; set; }

      public static HelpServiceManager HelpServiceManager
      {
         get { return sHelpServiceManager; }
      }

      public static EnumTranslator TheEnumTranslator
      {
         get { return sTheEnumTranslator; }
         set { sTheEnumTranslator = value; }
      }
   }

   /// <summary>One navigation the application was asked for.</summary>
   public class NavigationRequest
   {
      public NavigationRequest(ManagedObject target, EvteTo.CustomControls.ViewID? viewId, string text)
      {
         Target = target;
         ViewId = viewId;
         Text = text;
      }

      public ManagedObject Target { get; private set; }
      /// <summary>The view asked for; null for the object's default view.</summary>
      public EvteTo.CustomControls.ViewID? ViewId { get; private set; }
      /// <summary>The text of the link that asked, if any.</summary>
      public string Text { get; private set; }
   }

   /// <summary>The client application as the library sees it.</summary>
   public class ClientApp
   {
      /// <summary>Raised for each navigation request.</summary>
      public event Action<NavigationRequest> NavigationRequested;

      /// <summary>The property view the user is looking at, set by the host.</summary>
      public Control ActivePropView { get; set; }

      public Control GetActivePropView()
      {
         return ActivePropView;
      }

      public void NavigateTo(ManagedObject target)
      {
         Navigate(new NavigationRequest(target, null, null));
      }

      public void NavigateTo(ManagedObject target, EvteTo.CustomControls.ViewID viewId)
      {
         Navigate(new NavigationRequest(target, viewId, null));
      }

      public void NavigateTo(ManagedObject target, EvteTo.CustomControls.ViewID viewId, string text)
      {
         Navigate(new NavigationRequest(target, viewId, text));
      }

      private void Navigate(NavigationRequest request)
      {
         if (NavigationRequested != null) {
            NavigationRequested(request);
         }
      }
   }

   /// <summary>The help services the application knows, by id.</summary>
   public class HelpServiceManager
   {
      private readonly Dictionary<string, EvteTo.Vim.Ui.Framework.HelpService> mServices =
         new Dictionary<string, EvteTo.Vim.Ui.Framework.HelpService>();

      /// <summary>Registers the service under the id, replacing any earlier one.</summary>
      public void Insert(string id, EvteTo.Vim.Ui.Framework.HelpService service)
      {
         mServices[id] = service;
      }

      /// <summary>The service registered under the id, or null.</summary>
      public EvteTo.Vim.Ui.Framework.HelpService Get(string id)
      {
         EvteTo.Vim.Ui.Framework.HelpService service;
         return id != null && mServices.TryGetValue(id, out service) ? service : null;
      }
   }

   /// <summary>Display text for the keys of server enums ("poweredOn" shows as "Powered On").</summary>
   public class EnumTranslator
   {
      public string GetValue(Type enumType, string key)
      {
         if (string.IsNullOrEmpty(key)) {
            return string.Empty;
         }
         StringBuilder sb = new StringBuilder();
         for (int i = 0; i < key.Length; i++) {
            char c = key[i];
            if (c == '_') {
               sb.Append(' ');
            } else if (i == 0) {
               sb.Append(char.ToUpperInvariant(c));
            } else {
               if (char.IsUpper(c) && char.IsLower(key[i - 1])) {
                  sb.Append(' ');
               }
               sb.Append(c);
            }
         }
         return sb.ToString();
      }

      /// <summary>The keys of the enum whose display text contains the text (ignoring case).</summary>
      public string[] GetKeysMatchingTranslatedText(Type enumType, string text)
      {
         string[] keys = enumType.IsEnum ? Enum.GetNames(enumType) : new string[0];
         return keys.Where(k => GetValue(enumType, k).IndexOf(text ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0)
            .ToArray();
      }
   }

   /// <summary>
   /// A client link, "scheme://server/&lt;object&gt;?view=&lt;name&gt;": the object's reference is
   /// the path (URL-decoded), the rest is the query string.
   /// </summary>
   public class VpxClientUrl
   {
      private readonly string mMor;
      private readonly NameValueCollection mQueryString;

      public VpxClientUrl(string url)
      {
         string path = url ?? string.Empty;
         int query = path.IndexOf('?');
         mQueryString = HttpUtility.ParseQueryString(query < 0 ? string.Empty : path.Substring(query + 1));
         if (query >= 0) {
            path = path.Substring(0, query);
         }
         int scheme = path.IndexOf("://", StringComparison.Ordinal);
         if (scheme >= 0) {
            int slash = path.IndexOf('/', scheme + 3);
            path = slash < 0 ? string.Empty : path.Substring(slash + 1);
         }
         mMor = HttpUtility.UrlDecode(path.Trim('/'));
      }

      /// <summary>The reference of the object the link names.</summary>
      public string Mor
      {
         get { return mMor; }
      }

      public NameValueCollection QueryString
      {
         get { return mQueryString; }
      }
   }
}
