// Stand-in for the client's table of the server's privileges (VmomiSupport.PrivilegeIds): each
// privilege by its group and name; its value is the dotted id the server checks.
namespace VmomiSupport
{
   public static class PrivilegeIds
   {
      private static PrivilegeId P(string id) { return new PrivilegeId(id); }

      public static class Global
      {
         public static readonly PrivilegeId Settings = P("Global.Settings");
         public static readonly PrivilegeId SetCustomField = P("Global.SetCustomField");
      }

      public static class Folder
      {
         public static readonly PrivilegeId Rename = P("Folder.Rename");
         public static readonly PrivilegeId Delete = P("Folder.Delete");
      }

      public static class Datacenter
      {
         public static readonly PrivilegeId Rename = P("Datacenter.Rename");
         public static readonly PrivilegeId Delete = P("Datacenter.Delete");
      }

      public static class Datastore
      {
         public static readonly PrivilegeId Rename = P("Datastore.Rename");
         public static readonly PrivilegeId Move = P("Datastore.Move");
         public static readonly PrivilegeId Browse = P("Datastore.Browse");
         public static readonly PrivilegeId DeleteFile = P("Datastore.DeleteFile");
         public static readonly PrivilegeId FileManagement = P("Datastore.FileManagement");
      }

      public static class Network
      {
         public static readonly PrivilegeId Move = P("Network.Move");
         public static readonly PrivilegeId Delete = P("Network.Delete");
      }

      public static class DVSwitch
      {
         public static readonly PrivilegeId Modify = P("DVSwitch.Modify");
         public static readonly PrivilegeId Delete = P("DVSwitch.Delete");
         public static readonly PrivilegeId Move = P("DVSwitch.Move");
      }

      public static class DVPortgroup
      {
         public static readonly PrivilegeId Modify = P("DVPortgroup.Modify");
         public static readonly PrivilegeId Delete = P("DVPortgroup.Delete");
      }

      public static class Host
      {
         public static class Inventory
         {
            public static readonly PrivilegeId RenameCluster = P("Host.Inventory.RenameCluster");
            public static readonly PrivilegeId RemoveHostFromCluster = P("Host.Inventory.RemoveHostFromCluster");
            public static readonly PrivilegeId DeleteCluster = P("Host.Inventory.DeleteCluster");
         }

         public static class Config
         {
            public static readonly PrivilegeId Storage = P("Host.Config.Storage");
         }
      }

      public static class Resource
      {
         public static readonly PrivilegeId RenamePool = P("Resource.RenamePool");
         public static readonly PrivilegeId DeletePool = P("Resource.DeletePool");
         public static readonly PrivilegeId MovePool = P("Resource.MovePool");
         public static readonly PrivilegeId AssignVMToPool = P("Resource.AssignVMToPool");
         public static readonly PrivilegeId AssignVAppToPool = P("Resource.AssignVAppToPool");
      }

      public static class VApp
      {
         public static readonly PrivilegeId Rename = P("VApp.Rename");
         public static readonly PrivilegeId Delete = P("VApp.Delete");
         public static readonly PrivilegeId Move = P("VApp.Move");
         public static readonly PrivilegeId AssignVM = P("VApp.AssignVM");
         public static readonly PrivilegeId AssignVApp = P("VApp.AssignVApp");
         public static readonly PrivilegeId AssignResourcePool = P("VApp.AssignResourcePool");
      }

      public static class VirtualMachine
      {
         public static class Inventory
         {
            public static readonly PrivilegeId Delete = P("VirtualMachine.Inventory.Delete");
            public static readonly PrivilegeId Unregister = P("VirtualMachine.Inventory.Unregister");
         }

         public static class Config
         {
            public static readonly PrivilegeId Rename = P("VirtualMachine.Config.Rename");
            public static readonly PrivilegeId EditDevice = P("VirtualMachine.Config.EditDevice");
         }
      }

      public static class ScheduledTask
      {
         public static readonly PrivilegeId Create = P("ScheduledTask.Create");
         public static readonly PrivilegeId Edit = P("ScheduledTask.Edit");
         public static readonly PrivilegeId Delete = P("ScheduledTask.Delete");
         public static readonly PrivilegeId Run = P("ScheduledTask.Run");
      }
   }
}
