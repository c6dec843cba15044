/*
 * Builds badged icons for virtual machines and vApps that an extension manages, and gives tree
 * nodes the index of the right icon in a shared image list. Each base image becomes six images,
 * one per badge. All of them go in one flat list from a fixed offset: the default managed VM set,
 * then the default managed vApp set, then the extension icons grouped by service, extension key
 * and entity type. When an extension manager reports changes, extension icons are downloaded on
 * the thread pool. The whole list is then rebuilt and a change is fired, so callers can reload it
 * through AddIcons.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace VpxClientCommon
{
   public class ManagedByIcons
   {
      /// <summary>
      /// Holds one base image and its five badged copies, and remembers where that set of six
      /// starts in the flat list.
      /// </summary>
      private class Icon
      {
         /// <summary>
         /// Loads the shared badge overlays once, and later calls return at once. It must run
         /// before any Icon is built, because the constructor locks sBadges.
         /// </summary>
         static public void LoadBadges()
         {
            if (sBadges != null) return;

            sBadges = new Image[BadgeIndexes.NumBadges];
            // The Normal slot has no overlay, so slot 0 of every icon stays the plain base image.
            sBadges[BadgeIndexes.Normal   ] = null;
            sBadges[BadgeIndexes.Stuck    ] = VpxClientCommon.Localization.Resource.GetImage("badges/Stuck");
            sBadges[BadgeIndexes.Red      ] = VpxClientCommon.Localization.Resource.GetImage("badges/Red");
            sBadges[BadgeIndexes.Yellow   ] = VpxClientCommon.Localization.Resource.GetImage("badges/Yellow");
            sBadges[BadgeIndexes.PoweredOn] = VpxClientCommon.Localization.Resource.GetImage("badges/PoweredOn");
            sBadges[BadgeIndexes.Suspended] = VpxClientCommon.Localization.Resource.GetImage("badges/Suspended");
         }

         public Icon(Image image)
         {
            mImages = new Image[BadgeIndexes.NumBadges];
            mImages[0] = image;
            lock (sBadges)
            {
               // Slot 0 is the base image itself. Slots 1 to 5 each get a fresh copy with that
               // badge drawn at the top-left corner at the badge's own size.
               for (int i = 1; i < BadgeIndexes.NumBadges; i++)
               {
                  Image icon = new Bitmap(image);
                  if (sBadges[i] != null)
                  {
                     using (Graphics graphics = Graphics.FromImage(icon))
                     {
                        Image badge = sBadges[i];
                        graphics.DrawImage(badge, 0, 0, badge.Width, badge.Height);
                     }
                  }
                  mImages[i] = icon;
               }
            }
            // -1 marks an icon that no rebuild has placed yet, so ImageIndexFor falls back to the
            // caller's default.
            mStartImageIndex = -1;
         }

         /// <summary>
         /// Appends the six images in badge order, records where they start and returns the next
         /// free index. With startIndex 10 they fill 10 to 15 and 16 is returned.
         /// </summary>
         public int RecalculateImageList(int startIndex, List<Image> imageList)
         {
            mStartImageIndex = startIndex;
            for (int i = 0; i < BadgeIndexes.NumBadges; i++)
            {
               imageList.Add(mImages[i]);
            }
            return startIndex + BadgeIndexes.NumBadges;
         }

         /// <summary>
         /// For an icon placed at 10, badgeIndex 2 (Red) gives 12.
         /// </summary>
         public int ImageIndexFor(int badgeIndex, int defaultIndex)
         {
            // No start image means we're using defaultManagedVmImage
            return (mStartImageIndex == -1) ? defaultIndex : mStartImageIndex + badgeIndex;
         }

         private Image[] mImages; 
         private int mStartImageIndex;
        
         static private Image[] sBadges;
      }

      /// <summary>
      /// Map from type -> icon for that type for a given extension.
      /// Makes calculations easier since the TopologyNode knows the type but doesn't know the extension key.
      /// </summary>
      private class IconMap
      {
         public IconMap()
         {
            mIconMap = new Dictionary<string, Icon>();
         }

         public void ClearIcons()
         {
            lock (mIconMap)
            {
               mIconMap.Clear();
            }
         }

         public bool IsEmpty
         {
            get { return mIconMap.Count == 0; }
         }

         /// <summary>
         /// A second icon for the same type replaces the first.
         /// </summary>
         public void AddIcon(string type, Icon icon)
         {
            lock (mIconMap)
            {
               mIconMap[type] = icon;
            }
         }

         /// <summary>
         /// Unknown types fall back to defaultIndex, which callers set to the default managed
         /// icon's index.
         /// </summary>
         public int ImageIndexFor(string type, int badgeIndex, int defaultIndex)
         {
            lock (mIconMap)
            {
               return mIconMap.ContainsKey(type) ? mIconMap[type].ImageIndexFor(badgeIndex, defaultIndex) : defaultIndex;
            }
         }

         /// <summary>
         /// Places the icons in dictionary enumeration order, feeding each set's end index in as
         /// the next start.
         /// </summary>
         public int RecalculateImageList(int startIndex, List<Image> imageList)
         {
            int currIndex =  startIndex;
            lock (mIconMap)
            {
               foreach (Icon icon in mIconMap.Values)
               {
                  currIndex = icon.RecalculateImageList(currIndex, imageList);
               }
            }
            return currIndex;
         }

         private Dictionary<string, Icon> mIconMap;
      }

      /// <summary>
      /// Map from extension key -> IconMap.
      /// Fetches data from the extension manager as often as needed.
      /// </summary>
      private class ExtensionMap
      {
         /// <summary>
         /// Keeps the host of the service's connection URL so that "*" in icon URLs can be replaced
         /// by it. A bare IPv6 host such as ::1 becomes [::1] so the built URL stays valid.
         /// </summary>
         public ExtensionMap(VmomiSupport.VcExtensionManager manager, ManagedByIcons owner)
         {
            mOwner = owner;
            mExtensionIcons = new Dictionary<string, IconMap>();
            mUpdatedExtensions = new List<Vmomi.Extension>();
            mManager = manager;
            mServiceHost = mManager.Service.ConnectionInfo.Url.Host;
            System.Net.IPAddress address;
            if (System.Net.IPAddress.TryParse(mServiceHost, out address) &&
                address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 &&
                !mServiceHost.StartsWith("["))
            {
               // IPv6 addresses must be enclosed in brackets.
               // See RFC 2732 - http://www.faqs.org/rfcs/rfc2732.html
               mServiceHost = "[" + mServiceHost + "]";
            }
         }

         /// <summary>
         /// Until this runs, the map stays empty and every lookup returns the default index.
         /// </summary>
         public void Initialize()
         {
            mManager.ChangeListeners += OnExtensionChanges;
         }

         /// <summary>
         /// Looks up by the managed-by extension key, then by entity type, and any miss gives
         /// defaultIndex.
         /// </summary>
         public int ImageIndexFor(Vmomi.Ext.ManagedByInfo managedBy, int badgeIndex, int defaultIndex)
         {
            string key  = managedBy.ExtensionKey;
            string type = managedBy.Type;
            lock (mExtensionIcons)
            {
               return mExtensionIcons.ContainsKey(key) ? mExtensionIcons[key].ImageIndexFor(type, badgeIndex, defaultIndex) : defaultIndex;
            }
         }

         public int RecalculateImageList(int startIndex, List<Image> imageList)
         {
            int currIndex = startIndex;
            lock (mExtensionIcons)
            {
               foreach (IconMap iconMap in mExtensionIcons.Values)
               {
                  currIndex = iconMap.RecalculateImageList(currIndex, imageList);
               }
            }
            return currIndex;
         }

         /// <summary>
         /// Removed extensions are dropped at once under the icon lock, while updated ones are only
         /// queued. Download and rebuild run on a thread pool thread through HandleChangesAsync.
         /// </summary>
         private void OnExtensionChanges(VmomiSupport.VcExtensionManager manager, IEnumerable<Vmomi.Extension> updatedExtensions, IEnumerable<string> removedExtensions)
         {
            lock (mExtensionIcons)
            {
               foreach (string key in removedExtensions)
               {
                  mExtensionIcons.Remove(key);
               }
            }

            lock (mUpdatedExtensions)
            {
               mUpdatedExtensions.AddRange(updatedExtensions);
            }
            System.Threading.ThreadPool.QueueUserWorkItem(_ => HandleChangesAsync());
         }

         /// <summary>
         /// Drains the queue one extension at a time and takes the lock only to pop, so downloads
         /// run with no lock held.
         /// </summary>
         private void HandleChangesAsync()
         {
            List<string> badKeys = new List<string>();
            Dictionary<string, IconMap> newIconMap = new Dictionary<string, IconMap>();
            while (true)
            {
               Vmomi.Extension ext;
               lock (mUpdatedExtensions)
               {
                  if (mUpdatedExtensions.Count == 0) break;
                  ext = mUpdatedExtensions[0];
                  mUpdatedExtensions.RemoveAt(0);
               }

               string key = ext.Key;
               Vmomi.Ext.ManagedEntityInfoArray managedEntityInfo = ext.ManagedEntityInfo;
               // An extension with no managed entity info is marked bad, so any icons it had
               // before are removed below.
               if (managedEntityInfo == null || managedEntityInfo.Count == 0)
               {
                  badKeys.Add(key);
                  continue;
               }

               IconMap iconMap = new IconMap();
               foreach (Vmomi.Ext.ManagedEntityInfo entityInfo in managedEntityInfo)
               {
                  if (string.IsNullOrEmpty(entityInfo.SmallIconUrl))
                     continue;

                  // A URL whose host part is "*" resolves to the connected server's host.
                  string url = entityInfo.SmallIconUrl.Replace("*", mServiceHost);
                  // Icons on https URLs are logged and skipped, not fetched.
                  if (url.StartsWith("https:", StringComparison.CurrentCultureIgnoreCase))
                  {
                     VirtualInfrastructure.Utils.Log.Trace("Skipping icon '" + entityInfo.SmallIconUrl + "' in extension " + key + ": HTTPS not supported for icons");
                     continue;
                  }

                  Image image = VirtualInfrastructure.Utils.WebQuery.GetHttpImage(url);
                  if (image == null)
                  {
                     VirtualInfrastructure.Utils.Log.Trace("Unable to download icon for type '" + entityInfo.Type + "' in extension " + key + ". Resolved URL: " + url);
                     continue;
                  }

                  iconMap.AddIcon(entityInfo.Type, new Icon(image));
               }

               // If no entity gave a usable icon, the extension counts as bad and loses any
               // earlier icons.
               if (iconMap.IsEmpty)
               {
                  badKeys.Add(key);
               }
               else
               {
                  newIconMap[key] = iconMap;
               }
            }

            // Removals run before additions, all in one lock, so a lookup never sees the batch
            // half applied.
            lock (mExtensionIcons)
            {
               foreach (string key in badKeys)
               {
                  mExtensionIcons.Remove(key);
               }
               foreach (KeyValuePair<string, IconMap> pair in newIconMap)
               {
                  mExtensionIcons[pair.Key] = pair.Value;
               }
            }

            // New icons answer with the default index until this rebuild assigns their positions.
            mOwner.RecalculateImageList();
         }

         private ManagedByIcons mOwner;
         private Dictionary<string, IconMap> mExtensionIcons;
         private VmomiSupport.VcExtensionManager mManager;
         private string mServiceHost;
         private List<Vmomi.Extension> mUpdatedExtensions;
      }

      /// <summary>
      /// Map from service GUID -> ExtensionMap. 
      /// Only needed for HA cases such as direct connect to host and VC1 behind VC2
      /// because each VMODL context can see a different managed id to extension
      /// list.
      /// </summary>
      private class ServiceMap
      {
         public ServiceMap(ManagedByIcons owner)
         {
            mOwner = owner;
            mExtensionMap = new Dictionary<VmomiSupport.Service, ExtensionMap>();
         }

         /// <summary>
         /// Registers through a static event, so a map is added for each extension manager reported
         /// after this call.
         /// </summary>
         public void Initialize()
         {
            VmomiSupport.VcExtensionManager.ExtensionManagerChangeListeners += OnExtensionManagerChanges;
         }

         /// <summary>
         /// Only the first manager seen for a service gets an ExtensionMap, and later ones for the
         /// same service are ignored. Initialize runs after the lock is released.
         /// </summary>
         private void OnExtensionManagerChanges(VmomiSupport.VcExtensionManager newManager)
         {
            // NOTE: we could create a map to the extension manager, but GetExtensionManager will give us a
            // new non-const static VcExtensionManagerContext which we can't add a listener to.
            VmomiSupport.Service key = newManager.Service;
            ExtensionMap newExtensionMap = null;
            lock (mExtensionMap)
            {
               if (!mExtensionMap.ContainsKey(key))
               {
                  newExtensionMap = new ExtensionMap(newManager, mOwner);
                  mExtensionMap[key] = newExtensionMap;
               }
            }

            if (newExtensionMap != null)
            {
                newExtensionMap.Initialize();
            }
         }

         /// <summary>
         /// Extension icons continue right after the two default sets. The final index is not
         /// returned because no caller needs it.
         /// </summary>
         public void RecalculateImageList(int startIndex, List<Image> imageList)
         {
            int currIndex = startIndex;
            lock (mExtensionMap)
            {
               foreach (ExtensionMap extensionMap in mExtensionMap.Values)
               {
                  currIndex = extensionMap.RecalculateImageList(currIndex, imageList);
               }
            }
         }

         /// <summary>
         /// A service with no map falls back to defaultIndex.
         /// </summary>
         public int ImageIndexFor(Vmomi.Ext.ManagedByInfo managedBy, VmomiSupport.Service service, int badgeIndex, int defaultIndex)
         {
            lock (mExtensionMap)
            {
               return mExtensionMap.ContainsKey(service) ? mExtensionMap[service].ImageIndexFor(managedBy, badgeIndex, defaultIndex) : defaultIndex;
            }
         }

         private ManagedByIcons mOwner;
         private Dictionary<VmomiSupport.Service, ExtensionMap> mExtensionMap;
      }

      /// <summary>
      /// Slot numbers inside each icon's set of six. NumBadges is the set size and must equal the
      /// highest slot plus one.
      /// </summary>
      private class BadgeIndexes
      {
         public const int Normal    = 0;
         public const int Stuck     = 1;
         public const int Red       = 2;
         public const int Yellow    = 3;
         public const int PoweredOn = 4;
         public const int Suspended = 5;

         public const int NumBadges = 6;
      }

      private ServiceMap mServiceMap;
      private int mStartImageIndex;
      private List<Image> mImageList;
      private Icon mDefaultManagedVmIcon;
      private Icon mDefaultManagedVAppIcon;

      /// <summary>
      /// Order matters. Badges load before the default icons are built, the service map exists
      /// before the first rebuild calls into it, and listeners attach only after that rebuild.
      /// </summary>
      public ManagedByIcons(int startImageIndex)
      {
         mStartImageIndex = startImageIndex;
         mImageList = new List<Image>();
         Icon.LoadBadges();
         mDefaultManagedVmIcon = new Icon(VpxClientCommon.Localization.Resource.GetImage("inventory/ManagedVirtualMachine"));
         mDefaultManagedVAppIcon = new Icon(VpxClientCommon.Localization.Resource.GetImage("inventory/ManagedVApp"));
         mServiceMap = new ServiceMap(this);
         RecalculateImageList();
         mServiceMap.Initialize();
      }

      /// <summary>
      /// Appends the current images to a WinForms image list. The handed-out indices match only if
      /// that list already holds exactly startImageIndex images.
      /// </summary>
      public void AddIcons(ImageList imageList)
      {
         lock (mImageList)
         {
            foreach (Image image in mImageList)
            {
               imageList.Images.Add(image);
            }
         }
      }

      /// <summary>
      /// With start index S, the default VM set fills S to S+5, the default vApp set fills S+6 to
      /// S+11, and extension sets start at S+12. The change event fires after the lock is released.
      /// </summary>
      private void RecalculateImageList()
      {
         lock (mImageList)
         {
            mImageList.Clear();
            int startIndex = mStartImageIndex;

            // Add default icons
            startIndex = mDefaultManagedVmIcon.RecalculateImageList(startIndex, mImageList);
            startIndex = mDefaultManagedVAppIcon.RecalculateImageList(startIndex, mImageList);

            // Add extension icons
            mServiceMap.RecalculateImageList(startIndex, mImageList);
         }
         NavViewUtils.FireManagedByIconsChange();
      }

      /// <summary>
      /// VMs without managed-by info keep their image. Fallbacks run from the node's current index,
      /// to the default managed VM icon, to the extension's icon. Both image indexes change only
      /// when the result differs.
      /// </summary>
      public void SetImageIndex(VmomiSupport.VirtualMachineNode3 vmNode, TreeNode treeNode)
      {
         if (vmNode.ManagedBy == null)
            return;

         int badgeIndex = BadgeIndexFor(vmNode);
         int defaultImageIndex = mDefaultManagedVmIcon.ImageIndexFor(badgeIndex, treeNode.ImageIndex);
         int imageIndex = mServiceMap.ImageIndexFor(vmNode.ManagedBy, vmNode.Entity.Service, badgeIndex, defaultImageIndex);
         if (imageIndex != treeNode.ImageIndex)
         {
            treeNode.ImageIndex = imageIndex;
            treeNode.SelectedImageIndex = imageIndex;
         }
      }

      /// <summary>
      /// Precedence is a pending question, then red or yellow status, then powered-on or suspended
      /// state, else Normal. So a powered-on VM with red status gets the Red badge.
      /// </summary>
      private int BadgeIndexFor(VmomiSupport.VirtualMachineNode2 vmNode)
      {
         if (vmNode.Question != null)          return BadgeIndexes.Stuck;
         switch (vmNode.OverallStatus)
         {
            case Vmomi.ManagedEntity.Status.red   : return BadgeIndexes.Red;
            case Vmomi.ManagedEntity.Status.yellow: return BadgeIndexes.Yellow;
         }
         switch (vmNode.PowerState)
         {
            case Vmomi.VirtualMachine.PowerState.poweredOn : return BadgeIndexes.PoweredOn;
            case Vmomi.VirtualMachine.PowerState.suspended : return BadgeIndexes.Suspended;
         }
         return BadgeIndexes.Normal;
      }

      /// <summary>
      /// vApps only get the Normal, PoweredOn or Suspended badge. Without managed-by info, the
      /// caller's index comes back unchanged.
      /// </summary>
      public int ImageIndexFor(VmomiSupport.VirtualAppNode3 vAppNode, int defaultIndex)
      {
         if (vAppNode.ManagedBy == null)
            return defaultIndex;

         int badgeIndex = vAppNode.IsVAppRunning  ? BadgeIndexes.PoweredOn :
                          vAppNode.IsVAppSuspended? BadgeIndexes.Suspended :
                          BadgeIndexes.Normal;

         int defaultImageIndex   = mDefaultManagedVAppIcon.ImageIndexFor(badgeIndex, defaultIndex);
         return mServiceMap.ImageIndexFor(vAppNode.ManagedBy, vAppNode.Entity.Service, badgeIndex, defaultImageIndex);
      }
   }
}
