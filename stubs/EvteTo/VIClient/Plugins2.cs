// Stand-in for the client's plug-in interface (EvteTo.VIClient.Plugins2): how plug-ins name server
// objects, and the application object they are handed, whose inventory navigation is recorded and
// raised so the caller can see what was asked.
using System;
using System.Collections.Generic;

namespace EvteTo.VIClient.Plugins2
{
   /// <summary>A plug-in's reference to a server object.</summary>
   public interface ManagedObjectReference
   {
      string Id { get; }
      string ServerUuid { get; }
      string WsdlTypeName { get; }
   }

   /// <summary>The client application as plug-ins see it.</summary>
   public class VIApp
   {
      private readonly VIInventory mInventory = new VIInventory();

      public VIInventory Inventory
      {
         get { return mInventory; }
      }
   }

   /// <summary>The client's inventory as plug-ins see it.</summary>
   public class VIInventory
   {
      private readonly List<KeyValuePair<ManagedObjectReference, string>> mNavigations =
         new List<KeyValuePair<ManagedObjectReference, string>>();

      /// <summary>Raised for each navigation request: the object and the view name.</summary>
      public event Action<ManagedObjectReference, string> NavigationRequested;

      /// <summary>The navigation requests so far, oldest first.</summary>
      public IList<KeyValuePair<ManagedObjectReference, string>> Navigations
      {
         get { return mNavigations.AsReadOnly(); }
      }

      public void NavigateTo(ManagedObjectReference entity, string viewName)
      {
         mNavigations.Add(new KeyValuePair<ManagedObjectReference, string>(entity, viewName));
         if (NavigationRequested != null) {
            NavigationRequested(entity, viewName);
         }
      }
   }
}
