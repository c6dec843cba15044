// Stand-in for namespaces of the client runtime that the library imports but takes nothing from
// (VirtualInfrastructure.Data.Model, VirtualInfrastructure.Management, VirtualInfrastructure.Utils.ClientHub).
// Each holds one internal type only so that the namespace exists.

namespace VirtualInfrastructure.Data.Model
{
   /// <summary>Nothing of the data model is used; this keeps the namespace.</summary>
   internal static class NamespaceMarker { }
}

namespace VirtualInfrastructure.Management
{
   /// <summary>Nothing of the management layer is used; this keeps the namespace.</summary>
   internal static class NamespaceMarker { }
}

namespace VirtualInfrastructure.Utils.ClientHub
{
   /// <summary>Nothing of the client hub is used; this keeps the namespace.</summary>
   internal static class NamespaceMarker { }
}
