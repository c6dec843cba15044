// Stand-in for the server's faults (Vmomi.Fault): each is raised as an exception where the
// stand-in server refuses a call, and sent in a failed task's info.
using System;
using VirtualInfrastructure;

namespace Vmomi.Fault
{
   public class RuntimeFault : MethodFault
   {
      public RuntimeFault() { }
      public RuntimeFault(string message) : base(message) { }
   }
   public class RequestCanceled : RuntimeFault
   {
      public RequestCanceled(string message) : base(message) { }
   }
   public class NotSupported : RuntimeFault
   {
      public NotSupported(string message) : base(message) { }
   }
   public class InvalidArgument : RuntimeFault
   {
      public InvalidArgument(string message) : base(message) { }
      public string InvalidProperty { get; set; }
   }
   public class ManagedObjectNotFound : RuntimeFault
   {
      public ManagedObjectNotFound(string message) : base(message) { }
      public ManagedObject Obj { get; set; }
   }
   public class SecurityError : RuntimeFault
   {
      public SecurityError() { }
      public SecurityError(string message) : base(message) { }
   }
   /// <summary>The user lacks a privilege on an object.</summary>
   public class NoPermission : SecurityError
   {
      public NoPermission() { }
      public NoPermission(string message) : base(message) { }
      public ManagedObject Object { get; set; }
      public string PrivilegeId { get; set; }
   }
   public class InvalidLogin : MethodFault
   {
      public InvalidLogin(string message) : base(message) { }
   }
   public class InvalidName : MethodFault
   {
      public InvalidName(string message) : base(message) { }
      public string Name { get; set; }
   }
   public class DuplicateName : MethodFault
   {
      public DuplicateName(string message) : base(message) { }
      public string Name { get; set; }
      public ManagedObject Object { get; set; }
   }
   public class InvalidState : MethodFault
   {
      public InvalidState() { }
      public InvalidState(string message) : base(message) { }
   }
   public class InvalidPowerState : InvalidState
   {
      public InvalidPowerState(string message) : base(message) { }
   }
   /// <summary>The server refuses the method on this object (it is in the object's disabledMethod).</summary>
   public class MethodDisabled : RuntimeFault
   {
      public MethodDisabled(string message) : base(message) { }
      public string Source { get; set; }
   }
   /// <summary>The object is still used by others (a datastore or network by virtual machines).</summary>
   public class ResourceInUse : MethodFault
   {
      public ResourceInUse(string message) : base(message) { }
      public string Name { get; set; }
   }
   /// <summary>A folder cannot take the object (wrong kind, or the folder lies below it).</summary>
   public class InvalidFolder : MethodFault
   {
      public InvalidFolder(string message) : base(message) { }
      public ManagedEntity Target { get; set; }
   }
   public class NotEnoughLicenses : RuntimeFault { }
   public class LicenseExpired : NotEnoughLicenses { }
   public class VmFaultToleranceIssue : MethodFault
   {
      public VmFaultToleranceIssue() { }
   }
   public class VmFaultToleranceOpIssuesList : VmFaultToleranceIssue
   {
      public VmFaultToleranceOpIssuesList() { }
   }
   public class PowerOnFtSecondaryFailed : VmFaultToleranceIssue { }
   public class OvfConsumerPowerOnFault : InvalidState { }
   public class MissingNetworkIpConfig : MethodFault { }
   public class InvalidDatastore : MethodFault
   {
      public InvalidDatastore(string message) : base(message) { }
      public string DatastorePath { get; set; }
   }
   public class InvalidDatastorePath : InvalidDatastore
   {
      public InvalidDatastorePath(string message) : base(message) { }
   }
   public class InaccessibleDatastore : InvalidDatastore
   {
      public InaccessibleDatastore(string message) : base(message) { }
   }
   /// <summary>A fault about a datastore file.</summary>
   public class FileFault : MethodFault
   {
      public FileFault(string message) : base(message) { }
      public string File { get; set; }
   }
   public class FileNotFound : FileFault
   {
      public FileNotFound(string message) : base(message) { }
   }
   public class FileAlreadyExists : FileFault
   {
      public FileAlreadyExists(string message) : base(message) { }
   }
   public class CannotDeleteFile : FileFault
   {
      public CannotDeleteFile(string message) : base(message) { }
   }
}
