// Stand-in for the server's file manager (Vmomi.FileManager): makes folders and moves, copies and
// deletes files and folders on datastores, given as "[ds] dir/name" paths within a datacenter.
// The stand-in server (stubs/Server/Datastores.cs) does the work in the datastores' local folders.
using VirtualInfrastructure;

namespace Vmomi
{
   public class FileManager : ManagedObject
   {
      /// <summary>What a path names; its name is sent to the server. A virtual disk brings its extents along.</summary>
      public enum FileType { File, VirtualDisk }

      public void MakeDirectory(string name, Datacenter datacenter, bool createParentDirectories)
      {
         Service.Server.MakeDirectory(this, name, datacenter, createParentDirectories);
      }

      public Task Move(Datacenter sourceDatacenter, string sourceName, Datacenter destinationDatacenter,
                       string destinationName, bool force, string fileType)
      {
         return Service.Server.MoveOrCopy(this, "Move", sourceDatacenter, sourceName, destinationDatacenter,
                                          destinationName, force, fileType);
      }

      public Task Copy(Datacenter sourceDatacenter, string sourceName, Datacenter destinationDatacenter,
                       string destinationName, bool force, string fileType)
      {
         return Service.Server.MoveOrCopy(this, "Copy", sourceDatacenter, sourceName, destinationDatacenter,
                                          destinationName, force, fileType);
      }

      public Task Delete(Datacenter datacenter, string name, string fileType)
      {
         return Service.Server.DeleteFile(this, datacenter, name, fileType);
      }
   }
}
