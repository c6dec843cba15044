// Stand-in for the client runtime's exceptions (VirtualInfrastructure.Exceptions).
using System;

namespace VirtualInfrastructure.Exceptions
{
   /// <summary>An error of the client with a title for the dialog that shows it.</summary>
   public class VIException : Exception
   {
      public VIException(string message) : base(message) { }
      public string Title { get; set; }
   }

   /// <summary>A fault of the client itself rather than of the server.</summary>
   public class InternalError : VIException
   {
      public InternalError(string message) : base(message) { }
   }

   /// <summary>An error that is logged and not shown.</summary>
   public class SilentException : VIException
   {
      public SilentException(string message) : base(message) { }
   }

   /// <summary>The connection to the server failed during a call.</summary>
   public class ConnectionError : VIException
   {
      public ConnectionError(string message) : base(message) { }
      public MethodInvocationInfo InvocationInfo { get; set; }
   }

   /// <summary>No connected server has the asked uuid.</summary>
   public class ServerNotFoundError : VIException
   {
      public ServerNotFoundError(string message) : base(message) { }
   }
}
