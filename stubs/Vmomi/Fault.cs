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
      public RequestCanceled() { }
      public RequestCanceled(string message) : base(message) { }
   }
   public class NotSupported : RuntimeFault
   {
      public NotSupported() { }
      public NotSupported(string message) : base(message) { }
   }
   public class InvalidArgument : RuntimeFault
   {
      public InvalidArgument() { }
      public InvalidArgument(string message) : base(message) { }
      public string InvalidProperty { get; set; }
   }
   public class ManagedObjectNotFound : RuntimeFault
   {
      public ManagedObjectNotFound() { }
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
      public InvalidLogin() { }
      public InvalidLogin(string message) : base(message) { }
   }
   public class InvalidName : MethodFault
   {
      public InvalidName() { }
      public InvalidName(string message) : base(message) { }
      public string Name { get; set; }
   }
   public class DuplicateName : MethodFault
   {
      public DuplicateName() { }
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
      public InvalidPowerState() { }
      public InvalidPowerState(string message) : base(message) { }
   }
   /// <summary>The server refuses the method on this object (it is in the object's disabledMethod).</summary>
   public class MethodDisabled : RuntimeFault
   {
      public MethodDisabled() { }
      public MethodDisabled(string message) : base(message) { }
      public string Source { get; set; }
   }
   /// <summary>The object is still used by others (a datastore or network by virtual machines).</summary>
   public class ResourceInUse : MethodFault
   {
      public ResourceInUse() { }
      public ResourceInUse(string message) : base(message) { }
      public string Name { get; set; }
   }
   /// <summary>A folder cannot take the object (wrong kind, or the folder lies below it).</summary>
   public class InvalidFolder : MethodFault
   {
      public InvalidFolder() { }
      public InvalidFolder(string message) : base(message) { }
      public ManagedEntity Target { get; set; }
   }
   public class NotEnoughLicenses : RuntimeFault
   {
      public NotEnoughLicenses() { }
      public NotEnoughLicenses(string message) : base(message) { }
   }
   public class LicenseExpired : NotEnoughLicenses
   {
      public LicenseExpired() { }
      public LicenseExpired(string message) : base(message) { }
   }
   public class VmFaultToleranceIssue : MethodFault
   {
      public VmFaultToleranceIssue() { }
      public VmFaultToleranceIssue(string message) : base(message) { }
   }
   public class VmFaultToleranceOpIssuesList : VmFaultToleranceIssue
   {
      public VmFaultToleranceOpIssuesList() { }
      public VmFaultToleranceOpIssuesList(string message) : base(message) { }
   }
   public class PowerOnFtSecondaryFailed : VmFaultToleranceIssue
   {
      public PowerOnFtSecondaryFailed() { }
      public PowerOnFtSecondaryFailed(string message) : base(message) { }
   }
   public class OvfConsumerPowerOnFault : InvalidState
   {
      public OvfConsumerPowerOnFault() { }
      public OvfConsumerPowerOnFault(string message) : base(message) { }
   }
   public class MissingNetworkIpConfig : MethodFault
   {
      public MissingNetworkIpConfig() { }
      public MissingNetworkIpConfig(string message) : base(message) { }
   }
   public class InvalidDatastore : MethodFault
   {
      public InvalidDatastore() { }
      public InvalidDatastore(string message) : base(message) { }
      public string DatastorePath { get; set; }
   }
   public class InvalidDatastorePath : InvalidDatastore
   {
      public InvalidDatastorePath() { }
      public InvalidDatastorePath(string message) : base(message) { }
   }
   public class InaccessibleDatastore : InvalidDatastore
   {
      public InaccessibleDatastore() { }
      public InaccessibleDatastore(string message) : base(message) { }
   }
   /// <summary>A fault about a datastore file.</summary>
   public class FileFault : MethodFault
   {
      public FileFault() { }
      public FileFault(string message) : base(message) { }
      public string File { get; set; }
   }
   public class FileNotFound : FileFault
   {
      public FileNotFound() { }
      public FileNotFound(string message) : base(message) { }
   }
   public class FileAlreadyExists : FileFault
   {
      public FileAlreadyExists() { }
      public FileAlreadyExists(string message) : base(message) { }
   }
   public class CannotDeleteFile : FileFault
   {
      public CannotDeleteFile() { }
      public CannotDeleteFile(string message) : base(message) { }
   }
}
