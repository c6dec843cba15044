/*
 * Collects details of an event, task or fault into an HTML template page, and also into an
 * AssistanceData record that is URL-encoded into the page and can be saved as XML. Callers fill it
 * through AddEventData, AddTaskData, AddFaultData and AddErrorDetail before the page is shown.
 * BeforeDisplay then adds the resource path, the post site and the encoded data. The insert-mode
 * fields choose which template groups the detail rows land in, so the order of the
 * Set...InsertMode calls and the row helpers decides where each row appears.
 */
using System;
using System.Collections.Generic;
using VirtualInfrastructure;
using VirtualInfrastructure.Utils;
using Vmomi;
using Vmomi.Event;
using System.IO;
using VpxClientCommon.Util;
using VpxClientCommon.Localization;
using VmomiSupport;
using System.Web;
using System.Windows.Forms;

namespace VpxClientCommon.RAS
{
   public class AskEvteToPage : TemplatePage
   {
      /// <summary>
      /// These are the template group names that AddTypeDetailItem and AddAdditionalDetailItem
      /// write into. Only the three Set...InsertMode methods set them, and each public method that
      /// adds detail rows sets a mode first.
      /// </summary>
      private string _typeDetailsKey;
      private string _additionalDetailsKey;
      /// <summary>
      /// This record backs the page's Data field and the XML save. Each row helper adds its raw
      /// value here under an xml name, next to the visible row.
      /// </summary>
      private AssistanceData _data = new AssistanceData();

      public AskEvteToPage( Service service, Logger logger )
         : base( RASStrings.AskEvteToTemplate, service, logger )
      {
         _data = new AssistanceData();
      }

      public static string AskEvteToToolTipText
      {
         get
         {
            return RASStrings.AskEvteTo_ToolTip_Text;
         }
      }

      /// <summary>
      /// The category and time are always added, the description only for non-task events, and a
      /// TaskEvent's nested task info goes in under "info." names. Build info comes from
      /// AddTaskDataImpl for task events and from AddServiceBuildInfo otherwise, so it is added
      /// once either way.
      /// </summary>
      public void AddEventData( Vmomi.Event.Event e )
      {
         TaskEvent te = e as TaskEvent;
         _data.Type = AssistanceData.AssistanceType.Event;
         // Event mode must be set before the first row. AddTaskEventData switches to task mode for
         // the nested task rows and then back to event mode, so the entity rows below still land
         // in the event groups.
         SetEventInsertMode();

         // Event category
         EventHelper.EventCategoryResult ec = EventHelper.GetEventCategory( Service, e );
         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Event_Type, "category.Id", ec.ID );
         AddTypeDetailItem( RASStrings.AskEvteToPage_Event_TypeLabel, "category.Label", ec.Label );

         if ( te == null )
         {
            AddTypeDetailItem( RASStrings.AskEvteToPage_Event_Description, "description", e.FullFormattedMessage );
         }

         AddTypeDetailItem( RASStrings.AskEvteToPage_Event_Time, "createdTime", e.CreatedTime );

         if ( te != null )
         {
             AddTaskEventData(te);
         }
         else
         {
            AddServiceBuildInfo();
         }

         // Each entity argument adds a row only when the argument and its name are present. The
         // row carries the entity's WSDL type name under "<xmlName>.managedEntity", e.g.
         // "host.managedEntity".
         if ( e.ComputeResource != null )
         {
            AddEntityEventArgument( RASStrings.AskEvteToPage_Event_Target, "computeResource", e.ComputeResource, e.ComputeResource.ComputeResource );
         }

         if ( e.Datacenter != null )
         {
            AddEntityEventArgument( RASStrings.AskEvteToPage_Event_DataCenter, "datacenter", e.Datacenter, e.Datacenter.Datacenter );
         }

         if ( e.Ds != null )
         {
            AddEntityEventArgument( RASStrings.AskEvteToPage_Event_Datastore, "ds", e.Ds, e.Ds.Datastore );
         }

         if ( e.Host != null )
         {
            AddEntityEventArgument( RASStrings.AskEvteToPage_Event_Host, "host", e.Host, e.Host.Host );
            // For a host event in a multi-host inventory, this adds that host's own build next to
            // the server build.
            AddHostBuildInfo( e.Host.Host );
         }

         if ( e.Vm != null )
         {
            AddEntityEventArgument( RASStrings.AskEvteToPage_Event_VirtualMachine, "vm", e.Vm, e.Vm.Vm );
         }

         if (e.Dvs != null)
         {
            AddEntityEventArgument(RASStrings.AskEvteToPage_Event_DVS, "dvs", e.Dvs, e.Dvs.Dvs);
         }

         if (e.Net != null)
         {
            AddEntityEventArgument(RASStrings.AskEvteToPage_Event_Network, "net", e.Net, e.Net.Network);
         }

         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Event_ChainId, "chainId", e.ChainId );
         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Event_ChangeTag, "changeTag", e.ChangeTag );

         // Extended events also record their message and, when present, the managed object's type
         // name directly in the data, with no visible row.
         if ( e is ExtendedEvent )
         {
            ExtendedEvent ee = (ExtendedEvent)e;
            _data.AddSourceData( "extendedEvent", "true" );
            _data.AddSourceData( "message", ee.Message );
            if ( ee.ManagedObject != null )
            {
               _data.AddSourceData( "managedObject", FormatMO( ee.ManagedObject ) );
            }
         }
      }

      /// <summary>
      /// Only the object's WSDL type name is reported, so every ".managedEntity" and task id entry
      /// holds a type name.
      /// </summary>
      private string FormatMO( ManagedObject me )
      {
         return me.WsdlTypeName;
      }

      /// <summary>
      /// Looks up the first event of the task's event chain and, when one is found, reports it as
      /// an event. With no chain id or no event, it falls back to task rows of type Task. A failure
      /// while reading shows an exception dialog and adds nothing.
      /// </summary>
      public void AddTaskData( Vmomi.TaskInfo ti )
      {
         if ( ti == null )
         {
            return;
         }

         VcService service = Service;
         Vmomi.Event.EventManager eventManager = this.Service.ServiceInstanceContent.EventManager;
         Vmomi.Event.Event e = null;

         if ( ti.EventChainId > 0 )
         {
            Vmomi.Event.EventFilterSpec eventFilter = new Vmomi.Event.EventFilterSpec();
            eventFilter.EventChainId = ti.EventChainId;
            Vmomi.Event.EventHistoryCollector eventCollector = null;

            try
            {
               eventCollector = eventManager.CreateCollector( eventFilter );
               // Only one event is read; when the collector returns none, e stays null and the
               // task path below runs.
               Vmomi.Event.EventArray eventArray = eventCollector.ReadNext( 1 );
               if ( eventArray.Count > 0 )
               {
                  e = eventArray[ 0 ];
               }
            }
            catch ( Exception x )
            {
               VpxClientCommon.Util.Dialogs.ShowException( x );
               return;
            }
            finally
            {
               // The collector is removed whether reading succeeded or threw, on every path out of
               // the try.
               if ( eventCollector != null )
               {
                  eventCollector.Remove( null );
               }
            }
         }

         if ( e == null )
         {
            // Could not get the event, use the task instead.
            _data.Type = AssistanceData.AssistanceType.Task;
            AddTaskDataImpl( ti, false );
         }
         else
         {
            AddEventData( e );
         }
      }

      /// <summary>
      /// Adds the service's build under "hostBuild" when the inventory is a single host, otherwise
      /// under "serverBuild". Without a service it does nothing.
      /// </summary>
      private void AddServiceBuildInfo()
      {
         if ( Service == null )
            return;

         AboutInfo about = Service.ServiceInstanceContent.About;

         if ( Service.Inventory.IsSingleHost )
         {
            AddAdditionalDetailItem(RASStrings.AskEvteToPage_HostBuild, "hostBuild", about.Build);
         }
         else
         {
            AddAdditionalDetailItem(RASStrings.AskEvteToPage_VCBuild, "serverBuild", about.Build);
         }
      }

      private void AddHostBuildInfo( HostSystem host )
      {
         if ( host == null || Service == null )
             return;

         // In a single-host inventory AddServiceBuildInfo has already written "hostBuild", so
         // adding it here would duplicate the entry.
         if ( Service.Inventory.IsSingleHost)
            return; // Already added earlier

         // Returns quietly when the inventory has no node or no about info for this host.
         HostSystemNode node = Service.Inventory.GetNode<HostSystemNode>( host );
         if ( node == null )
            return;

         AboutInfo about = node.AboutInfo;
         if ( about == null )
            return;

         AddAdditionalDetailItem( RASStrings.AskEvteToPage_HostBuild, "hostBuild", about.Build );
      }

      private void AddTaskEventData(TaskEvent te)
      {
         AddTaskDataImpl(te.Info, true);
         SetEventInsertMode();
      }

      /// <summary>
      /// Adds task rows in task mode. When nestedInEvent is true, every task-specific xml name gets
      /// the prefix "info.", e.g. "info.startTime", and the state row is left out. The
      /// "reason.source" keys never carry the prefix.
      /// </summary>
      private void AddTaskDataImpl(Vmomi.TaskInfo ti, bool nestedInEvent)
      {
         string prefix = string.Empty;
         if ( ti == null )
         {
            return;
         }

         if ( nestedInEvent )
         {
            prefix = "info.";
         }

         SetTaskInsertMode();
         // Build info is added here, which is why AddEventData skips its own call for task events.
         AddServiceBuildInfo();

         if ( ti.Name != null )
         {
            AddTypeDetailItem( RASStrings.AskEvteToPage_Task_Name, prefix + "name", ti.Name.Value );
         }

         // A task error adds its message as a visible row and the error's WSDL type name as an
         // additional row.
         if ( ti.Error != null )
         {
            Type type = ti.Error.GetType();
            string wsdlTypeName = Service.TypeDomainConverter.ToWsdlTypeName( type );
            AddTypeDetailItem( RASStrings.AskEvteToPage_Error_Status, prefix + "error.message", ti.Error.Message );
            AddAdditionalDetailItem( RASStrings.AskEvteToPage_Error_Type, prefix + "error.type", wsdlTypeName );
         }

         AddTypeDetailItem( RASStrings.AskEvteToPage_Task_Description, prefix + "description", EventHelper.GetTaskDescription( ti ) );
         AddTypeDetailItem( RASStrings.AskEvteToPage_Task_StartTime, prefix + "startTime", ti.StartTime );
         AddTypeDetailItem( RASStrings.AskEvteToPage_Task_CompletedTime, prefix + "completeTime", ti.CompleteTime );
         AddTaskTarget( ti );

         // Each matching reason type records its source. Alarm and schedule reasons also record
         // the type names of the objects they refer to, under "reason.alarm", "reason.entity" or
         // "reason.scheduledTask" plus ".managedEntity", prefixed when nested.
         TaskReasonUser trUser = ti.Reason as TaskReasonUser;
         if ( trUser != null )
         {
            _data.AddSourceData( "reason.source", "user" );
         }

         TaskReasonAlarm trAlarm = ti.Reason as TaskReasonAlarm;
         if ( trAlarm != null )
         {
            _data.AddSourceData( "reason.source", "alarm" );
            AddManagedObject( RASStrings.AskEvteToPage_Task_AlarmName, prefix + "reason.alarm", trAlarm.AlarmName, trAlarm.Alarm );
            AddManagedObject( RASStrings.AskEvteToPage_Task_AlarmEntity, prefix + "reason.entity", trAlarm.EntityName, trAlarm.Entity );
         }

         TaskReasonSchedule trSchedule = ti.Reason as TaskReasonSchedule;
         if ( trSchedule != null )
         {
            _data.AddSourceData( "reason.source", "scheduledTask" );
            AddManagedObject( RASStrings.AskEvteToPage_Task_ScheduledTask, prefix + "reason.scheduledTask", trSchedule.Name, trSchedule.ScheduledTask );
         }

         // Tasks nested in an event leave out the state row.
         if ( !nestedInEvent )
         {
            AddTypeDetailItem( RASStrings.AskEvteToPage_Task_State, prefix + "state", ti.State_ );
         }

         if ( ti.Task != null )
         {
            AddAdditionalDetailItem( RASStrings.AskEvteToPage_Task_Id, prefix + "task", FormatMO( ti.Task ) );
         }

         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Task_Cancelable, prefix + "cancelable", ti.Cancelable );
         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Task_Cancelled, prefix + "cancelled", ti.Cancelled );
         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Task_ChangeTag, prefix + "changeTag", ti.ChangeTag );
         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Task_DescriptionId, prefix + "descriptionId", ti.DescriptionId );
         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Task_EventChainId, prefix + "eventChainId", ti.EventChainId );

         // Progress is read through .Value only when it is not null, so the row appears only while
         // a value is set.
         if ( ti.Progress != null )
         {
            AddAdditionalDetailItem( RASStrings.AskEvteToPage_Task_Progress, prefix + "progress", ti.Progress.Value );
         }
      }

      /// <summary>
      /// Records the type name of the task's target when EventHelper reports a target with a
      /// non-null entity. No visible row is added.
      /// </summary>
      private void AddTaskTarget( TaskInfo ti )
      {
         EventHelper.TaskTargetResult? tr = EventHelper.GetTaskTarget( ti );
         if ( tr != null )
         {
            if ( tr.Value.Entity != null )
            {
               _data.AddSourceData( "entity.managedEntity", FormatMO( tr.Value.Entity ) );
            }
         }
      }

      /// <summary>
      /// Fault mode is set before the null check, so even a null fault changes where later rows go.
      /// It then adds message, type, target and method rows, and in a multi-host inventory the host
      /// that owns the target.
      /// </summary>
      public void AddFaultData( FaultObject error )
      {
         SetFaultInsertMode();
         if ( error == null )
            return;

         _data.Type = AssistanceData.AssistanceType.Fault;
         AddServiceBuildInfo();

         Type type = error.GetType();
         string wsdlTypeName = Service.TypeDomainConverter.ToWsdlTypeName( type );
         AddTypeDetailItem( RASStrings.AskEvteToPage_Error_Status, "error.message", error.Message );
         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Error_Type, "error.type", wsdlTypeName );
         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Error_Entity, "error.entity", FormatMO( error.InvocationInfo.Target ) );
         AddAdditionalDetailItem( RASStrings.AskEvteToPage_Error_Method, "error.method", error.InvocationInfo.MethodName.Value );

         // here we need to add the host name from the inventory.
         if ( !Service.Inventory.IsSingleHost )
         {
            ManagedObject target = error.InvocationInfo.Target;
            Vmomi.ComputeResource cr = target as Vmomi.ComputeResource;
            Vmomi.ResourcePool rp = target as Vmomi.ResourcePool;
            Vmomi.VirtualMachine vm = target as Vmomi.VirtualMachine;
            // A host target is used as it is. A compute resource, resource pool or virtual machine
            // is mapped to its host through Inventory.HostFor, and any other target leaves host
            // null, so no host rows are added.
            Vmomi.HostSystem host = target as Vmomi.HostSystem;

            if ( cr != null )
            {
               host = Service.Inventory.HostFor[ cr ];
            }
            else if ( rp != null )
            {
               host = Service.Inventory.HostFor[ rp ];
            }
            else if ( vm != null )
            {
               host = Service.Inventory.HostFor[ vm ];
            }

            if ( host != null )
            {
               HostSystemNode node = Service.Inventory.GetNode<HostSystemNode>( host );
               // The inventory may not have a node for this host yet.
               if ( node != null )
                  AddManagedObject( RASStrings.AskEvteToPage_Event_Host, "host", node.Name, host );
               // AddHostBuildInfo repeats the node lookup and adds nothing when the node is
               // missing.
               AddHostBuildInfo( host );
            }
         }
      }

      /// <summary>
      /// Lists the error stack as ErrorDetailItem rows. The first FaultObject met is not listed;
      /// each later fault adds a row and a message keyed "fault:" plus its WSDL type name. Every
      /// localizable message at every level is both listed and recorded.
      /// </summary>
      public void AddErrorDetail(ErrorStack es)
      {
         string indent = string.Empty;
         bool first = true;
         // Walks the cause chain; each deeper level gets one more &nbsp; of indent.
         while (es != null)
         {
            FaultObject error = es.Owner as FaultObject;
            if ( error != null )
            {
               if ( !first )
               {
                  HtmlTemplate.GroupItem errDetail = Template.AddGroup( "ErrorDetailItem" );
                  errDetail["Text"] = indent + error.Message;

                  LocalizableMessage localizedMsg = new LocalizableMessage();
                  localizedMsg.Key = "fault:" + Service.TypeDomainConverter.ToWsdlTypeName( error.GetType() );
                  localizedMsg.Message = error.Message;
                  _data.AddMessage( localizedMsg );
               }
               else
               {
                  first = false;
               }
            }

            if ( es.Messages != null )
            {
               foreach ( Vmomi.LocalizableMessage localizedMsg in es.Messages )
               {
                  HtmlTemplate.GroupItem errDetail = Template.AddGroup( "ErrorDetailItem" );
                  errDetail["Text"] = indent + localizedMsg.Message;
                  _data.AddMessage( localizedMsg );
               }
            }

            indent += "&nbsp;";
            es = es.Cause;
         }
      }

      /// <summary>
      /// Writes to the fixed "EventDetailItem" group whatever the current mode is, with the same
      /// null and empty-text filtering as the other row helpers.
      /// </summary>
      private void AddEventDetailItem( string displayName, string xmlName, object value )
      {
         if ( value == null )
         {
            return;
         }

         string strValue = value.ToString();

         if ( strValue.Length == 0 )
         {
            return;
         }

         HtmlTemplate.GroupItem item = Template.AddGroup( "EventDetailItem" );
         item[ "Name" ] = displayName;
         item[ "Value" ] = value.ToString();
         _data.AddSourceData( xmlName, value );
      }

      private void SetEventInsertMode()
      {
         _typeDetailsKey = "EventDetailItem";
         _additionalDetailsKey = "AdditionalEventItem";
      }

      private void SetTaskInsertMode()
      {
         _typeDetailsKey = "TaskDetailItem";
         _additionalDetailsKey = "AdditionalTaskItem";
      }

      private void SetFaultInsertMode()
      {
         _typeDetailsKey = "FaultDetailItem";
         _additionalDetailsKey = "AdditionalFaultItem";
      }

      /// <summary>
      /// Skips null values and values whose text is empty, then hands the text to the four-argument
      /// overload.
      /// </summary>
      private void AddTypeDetailItem( string displayName, string xmlName, object value )
      {
         if ( value == null )
         {
            return;
         }

         string strValue = value.ToString();
         if ( strValue.Length == 0 )
         {
            return;
         }

         AddTypeDetailItem( displayName, xmlName, strValue, value );
      }

      /// <summary>
      /// Writes a row to the current type-details group. A non-null displayText is replaced by
      /// value.ToString(), so the shown text comes from value, while the data record keeps value
      /// itself.
      /// </summary>
      private void AddTypeDetailItem( string displayName, string xmlName, string displayText, object value )
      {
         if ( value == null )
         {
            return;
         }

         if ( displayText != null )
         {
            displayText = value.ToString();
         }

         HtmlTemplate.GroupItem item = Template.AddGroup( _typeDetailsKey );
         item[ "Name" ] = displayName;
         item[ "Value" ] = displayText;
         _data.AddSourceData( xmlName, value );
      }

      /// <summary>
      /// Skips arguments that are null or have an empty name. The name decides whether a row is
      /// added, but only the entity's type name is recorded.
      /// </summary>
      private void AddEntityEventArgument( string displayName, string xmlName, EntityEventArgument value, Vmomi.ManagedEntity me )
      {
         if ( value == null )
         {
            return;
         }

         if ( string.IsNullOrEmpty( value.Name ) )
         {
            return;
         }

         AddManagedObject( displayName, xmlName, value.Name, me );
      }

      /// <summary>
      /// The name only decides whether anything is added. The row label is displayName passed
      /// through AskEvteToPage_GuidFormat, and the value is the object's WSDL type name under
      /// "&lt;xmlName&gt;.managedEntity". A null object adds nothing.
      /// </summary>
      private void AddManagedObject( string displayName, string xmlName, string name, ManagedObject me )
      {
         if ( string.IsNullOrEmpty( name ) )
         {
            return;
         }

         if ( me != null )
         {
            AddAdditionalDetailItem( string.Format( RASStrings.AskEvteToPage_GuidFormat, displayName ), xmlName + ".managedEntity", FormatMO( me ) );
         }
      }

      /// <summary>
      /// Writes a row to the current additional-details group, skipping null values and empty text.
      /// The row shows the text, while the data record gets the original value.
      /// </summary>
      private void AddAdditionalDetailItem( string displayName, string xmlName, object value )
      {
         if ( value == null )
         {
            return;
         }

         string strValue = value.ToString();
         if ( strValue.Length == 0 )
         {
            return;
         }

         HtmlTemplate.GroupItem item = Template.AddGroup( _additionalDetailsKey );
         item[ "Name" ] = displayName;
         item[ "Value" ] = strValue;
         _data.AddSourceData( xmlName, value );
      }

      /// <summary>
      /// Runs before the page is rendered. Reading DefaultResourcePath also writes the style and
      /// image files into the temp resource folder.
      /// </summary>
      protected override void BeforeDisplay()
      {
         Template.AddValue( "ResourcePath", DefaultResourcePath );
         string postSite = RASStrings.AskEvteToPage_PostSite;

         if ( Service != null )
         {
             // A non-empty "submitToEvteToUrl" user option replaces the default post site.
             string userDefinedSite = Service.UserOptions.GetValue("submitToEvteToUrl");

            if ( !string.IsNullOrEmpty( userDefinedSite ) )
               postSite = userDefinedSite;
         }
         Template.AddValue( "AskEvteToPostSite", postSite );
         // Must run after all the Add... calls, since it encodes the data as it stands at this
         // moment.
         AddDataField();
         Log.Trace( _data.ToLogString(  ), "VOB" );
      }

      protected override string FileNamePrefix
      {
         get { return "SubmitToEvteTo"; }
      }

      protected override string SaveAsFilter
      {
         get
         {
            return string.Format( RASStrings.AskEvteToPage_SaveAsFilter, base.SaveAsFilter );
         }
      }

      /// <summary>
      /// Reached from the save dialog for any extension other than .html; only XML is expected
      /// here.
      /// </summary>
      protected override void SaveAsOther( string fileName )
      {
         VpxDebug.Assert( Path.GetExtension( fileName ).ToLower() == ".xml", fileName + " is not an xml file" );
         SaveAsXml( fileName );
      }

      private void SaveAsXml( string fileName )
      {
         // Writes the same XML that AddDataField encodes into the page, passed through
         // StringOps.ToCrLf.
         File.WriteAllText( fileName, StringOps.ToCrLf( _data.ToXml() ) );
      }

      private void AddDataField()
      {
         Template.AddValue( "Data", HttpUtility.UrlEncode( _data.ToXml() ) );
      }

      /// <summary>
      /// Adds the error-stack icon to the resource folder after the shared style and image files.
      /// </summary>
      protected override void OnSaveResources(string destPath)
      {
         base.OnSaveResources( destPath );

         Resource.GetImage( "icons/error-stack" ).Save( Path.Combine( destPath, "error-stack-icon.png" ) );
      }
   }
}
