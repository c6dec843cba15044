namespace VpxClientCommon.DatastoreBrowserClient.Private
{
   /// <summary>
   /// The top of the store tree, above the datastores ("Datastores"). It has no parent and counts
   /// as a container; callers test for it with "is" to know they stand at the top level.
   /// </summary>
   internal interface IRootInfoItem : IStorageItemInfo
   {
   }
}
