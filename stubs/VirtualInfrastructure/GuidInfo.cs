// Stand-in for the client runtime's parsed object reference (VirtualInfrastructure.GuidInfo): the
// server uuid, type name and id that a ManagedObject.Guid text ("uuid/type/id") joins.
using System;

namespace VirtualInfrastructure
{
   public struct GuidInfo
   {
      /// <summary>What Parse gives for a text that names no object.</summary>
      public static readonly GuidInfo INVALID = new GuidInfo();

      private readonly string mServerUuid;
      private readonly string mWsdlTypeName;
      private readonly string mId;

      public GuidInfo(string serverUuid, string wsdlTypeName, string id)
      {
         mServerUuid = serverUuid;
         mWsdlTypeName = wsdlTypeName;
         mId = id;
      }

      public string ServerUuid { get { return mServerUuid; } }
      public string WsdlTypeName { get { return mWsdlTypeName; } }
      public string Id { get { return mId; } }

      /// <summary>Reads "uuid/type/id"; false, with INVALID, when a part is missing or empty.</summary>
      public static bool Parse(string guid, out GuidInfo info)
      {
         info = INVALID;
         string[] parts = (guid ?? "").Split('/');
         if (parts.Length != 3 || Array.Exists(parts, p => p.Trim().Length == 0)) {
            return false;
         }
         info = new GuidInfo(parts[0], parts[1], parts[2]);
         return true;
      }

      public override bool Equals(object obj)
      {
         if (!(obj is GuidInfo)) {
            return false;
         }
         GuidInfo other = (GuidInfo)obj;
         return other.mServerUuid == mServerUuid && other.mWsdlTypeName == mWsdlTypeName && other.mId == mId;
      }

      public override int GetHashCode()
      {
         return (mServerUuid ?? "").GetHashCode() ^ (mWsdlTypeName ?? "").GetHashCode() ^ (mId ?? "").GetHashCode();
      }

      public override string ToString() { return mServerUuid + "/" + mWsdlTypeName + "/" + mId; }
   }
}
