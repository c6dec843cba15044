// Stand-in for the server's object model (Vmomi): messages, key/value pairs, tags and the other
// plain values the server sends.
using System;
using System.Collections.Generic;
using VirtualInfrastructure;

namespace Vmomi
{
   public class KeyAnyValue : DataObject
   {
      public string Key { get; set; }
      public object Value { get; set; }
   }

   public class KeyAnyValueArray : ArrayObject<KeyAnyValue>
   {
      public KeyAnyValueArray() { }
   }

   /// <summary>A message the client localizes through the server's catalog, by key and arguments.</summary>
   public class LocalizableMessage : DataObject
   {
      public string Key { get; set; }
      public KeyAnyValueArray Arg { get; set; }
      public string Message { get; set; }
      public static LocalizableMessage NewInstance() { return new LocalizableMessage { Arg = new KeyAnyValueArray() }; }
   }

   public class LocalizableMessageArray : ArrayObject<LocalizableMessage>
   {
      public LocalizableMessageArray() { }
      public LocalizableMessageArray(int capacity) : base(capacity) { }
   }

   public class AnyArray : ArrayObject<object>
   {
      public AnyArray() { }
   }

   public class Tag : DataObject
   {
      public string Key { get; set; }
   }

   public class TagArray : ArrayObject<Tag>
   {
      public TagArray() { }
   }

   public class DynamicProperty : DataObject
   {
      public PropertyPath Name { get; set; }
      public object Val { get; set; }
   }

   public class DynamicPropertyArray : ArrayObject<DynamicProperty>
   {
      public DynamicPropertyArray() { }
   }
}

// The callers reach these through the client runtime's namespace (VirtualInfrastructure), some of
// them without importing Vmomi, so they are declared there once.
namespace VirtualInfrastructure
{
   /// <summary>A server fault: raised as an exception, sent inside task results.</summary>
   public class MethodFault : FaultObject
   {
      public MethodFault() { }
      public MethodFault(string message) : base(message) { }
   }

   public class PropertyPathArray : ArrayObject<PropertyPath>
   {
      public PropertyPathArray() { }
   }

   public class ManagedObjectArray : ArrayObject<ManagedObject>
   {
      public ManagedObjectArray() { }
      public ManagedObjectArray(IEnumerable<ManagedObject> items) : base(items) { }
   }
}

namespace Vmomi.Vm
{
   using VirtualInfrastructure;

   /// <summary>A message a virtual machine raised, with its id, text and arguments.</summary>
   public class Message : DataObject
   {
      public string Id { get; set; }
      public string Text { get; set; }
      public AnyArray Argument { get; set; }
   }

   public class MessageArray : ArrayObject<Message>
   {
      public MessageArray() { }
   }
}
