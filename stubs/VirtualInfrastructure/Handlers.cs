// Stand-in for the client runtime's callback and provider contracts (VirtualInfrastructure):
// one-value notifications, property-collector update handlers, and faults with a long message.
using Vmomi.Core;

namespace VirtualInfrastructure
{
   /// <summary>Tells a listener of one value: a node that is ready, an invocation that returned.</summary>
   public delegate void NotifyHandler<T>(T value);

   /// <summary>Receives the updates of property-collector filters.</summary>
   public delegate void UpdatesHandler(PropertyCollector.FilterUpdateArray updates);

   /// <summary>Hands the raw property-collector updates it receives on to its listeners.</summary>
   public interface RawUpdatesProvider
   {
      UpdatesHandler RawUpdatesListeners { get; set; }
   }

   /// <summary>An error that has a longer message than its Message.</summary>
   public interface DetailedMessageProvider
   {
      string DetailedMessage { get; }
   }
}
