// Stand-in for the client's UI component framework (EvteTo.Vim.Ui.Framework): the context a view
// is shown for, the property sets that carry it, the component interfaces that views, toolbars,
// wizards and plug-in extensions implement, and the help service interface.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace EvteTo.Vim.Ui.Framework
{
   /// <summary>What a component is shown for: a server connection and a set of named values.</summary>
   public interface VimContext
   {
      VmomiSupport.Service Service { get; }
      object Manager { get; }
      DynamicPropertySet Data { get; }
   }

   public class VimContextImpl : VimContext
   {
      private readonly DynamicPropertySetImpl mData = new DynamicPropertySetImpl();

      public VmomiSupport.Service Service { get; set; }
      public object Manager { get; set; }
      /// <summary>A DynamicPropertySetImpl that the context owns; add values to it.</summary>
      public DynamicPropertySet Data { get { return mData; } }
   }

   /// <summary>Describes the properties a component expects.</summary>
   public interface DynamicPropertySpec
   {
   }

   public class DynamicPropertySpecImpl : DynamicPropertySpec
   {
      private readonly List<KeyValuePair<string, Type>> mPropertyIds = new List<KeyValuePair<string, Type>>();

      public void AddPropertyId(Type type)
      {
         AddPropertyId(type, string.Empty);
      }

      public void AddPropertyId(Type type, string name)
      {
         mPropertyIds.Add(new KeyValuePair<string, Type>(name ?? string.Empty, type));
      }
   }

   /// <summary>
   /// An ordered list of named values. A name may occur more than once; lookups by name take the
   /// last one.
   /// </summary>
   public interface DynamicPropertySet : IEnumerable<KeyValuePair<string, object>>
   {
      /// <summary>The values in the order they were added.</summary>
      object[] Values { get; }
      /// <summary>The last value added under the name; throws KeyNotFoundException when there is none.</summary>
      T Properties<T>(string name);
   }

   public class DynamicPropertySetImpl : DynamicPropertySet, DynamicPropertySpec
   {
      private readonly List<KeyValuePair<string, object>> mProperties = new List<KeyValuePair<string, object>>();

      /// <summary>Adds a value without a name (the empty name).</summary>
      public void AddProperty(object value)
      {
         AddProperty(value, string.Empty);
      }

      public void AddProperty(object value, string name)
      {
         mProperties.Add(new KeyValuePair<string, object>(name ?? string.Empty, value));
      }

      public object[] Values
      {
         get { return mProperties.Select(p => p.Value).ToArray(); }
      }

      public T Properties<T>(string name)
      {
         for (int i = mProperties.Count - 1; i >= 0; i--) {
            if (mProperties[i].Key == name) {
               return (T)mProperties[i].Value;
            }
         }
         throw new KeyNotFoundException("No property named '" + name + "'.");
      }

      public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
      {
         return mProperties.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }

   /// <summary>A part of the client's UI that is shown for a context.</summary>
   public interface VimComponent
   {
      string Id { get; }
      object Content { get; set; }
      VimComponent Owner { get; set; }
      VimContext VimContext { get; set; }
      DynamicPropertySpec VimContextSpec { get; }
   }

   /// <summary>A component that can hold other components.</summary>
   public interface ManagedVimComponent : VimComponent
   {
      void BeforeAdded(ManagedVimComponent parent);
      void AddComponent(ManagedVimComponent child, DynamicPropertySet customizations);
      bool RemoveComponent(ManagedVimComponent child);
      bool AdmitsSubComponents { get; }
      List<VimComponent> SubComponents { get; }
      DynamicPropertySpec ExpectedChildCustomizations { get; }
   }

   /// <summary>A view that shows data for its context.</summary>
   public interface VimViewData : ManagedVimComponent
   {
   }

   /// <summary>A view with tabs, one per child view.</summary>
   public interface VimPropViewBase : VimViewData
   {
   }

   /// <summary>A toolbar whose buttons act on its context.</summary>
   public interface VimToolBar : VimViewData
   {
   }

   /// <summary>A component a plug-in adds to a view or toolbar.</summary>
   public interface ExtensionVimComponent : ManagedVimComponent
   {
      /// <summary>The view the host made for the plug-in's content.</summary>
      Control View { get; set; }
      /// <summary>Whether the host drops the component when it is removed (else it keeps it for reuse).</summary>
      bool UnloadExtension { get; }
      /// <summary>Called by the host when the plug-in's view is shown.</summary>
      void Activate();
   }

   /// <summary>Opens the client's help.</summary>
   public interface HelpService
   {
      string StandardHelpDirectory { get; }
      void ShowHelp(string filename, string path, string topicID, string context, string clientVersion);
   }
}
