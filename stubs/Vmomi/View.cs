// Stand-in for the server's views (Vmomi.View): a list view is a server-side set of objects
// (property "view") that a property-collector filter can traverse, changed as the client scrolls.
using System;
using VirtualInfrastructure;

namespace Vmomi.View
{
   public class View : ManagedObject
   {
      /// <summary>Removes the view from the server.</summary>
      public MethodInvocation Destroy(MethodInvocationReturnHandler handler)
      {
         return Service.Server.Invoke(this, "DestroyView", new object[0], handler, delegate {
            Service.Server.DestroyView(this);
            return null;
         });
      }
   }

   public class ManagedObjectView : View { }

   public class ListView : ManagedObjectView
   {
      /// <summary>Makes the view hold just obj (null: nothing); returns those the server does not know.</summary>
      public ManagedObjectArray Reset(ManagedObjectArray obj) { return Service.Server.ResetListView(this, obj); }

      /// <summary>Adds and removes objects; returns those of add the server does not know.</summary>
      public ManagedObjectArray Modify(ManagedObjectArray add, ManagedObjectArray remove)
      {
         return Service.Server.ModifyListView(this, add, remove);
      }
   }

   public class ViewManager : ManagedObject
   {
      /// <summary>A new list view holding the objects the server knows of obj.</summary>
      public ListView CreateListView(ManagedObjectArray obj) { return Service.Server.CreateListView(this, obj); }
   }
}
