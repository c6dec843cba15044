/*
 * Holds a view type together with a Type, constructor argument types and argument values. Type
 * defaults to ViewEx and ArgTypes to an empty array; Args stays null unless the four-argument
 * constructor sets it.
 */
using System;
using System.Windows.Forms;
using EvteTo.CustomControls;
using EvteTo.CustomControls.AutomationAccess;

namespace VpxClientCommon
{
    public class ViewConstructorProp {
       public ViewType ViewType;
       public Type Type = typeof(ViewEx);
       public Type[] ArgTypes = Type.EmptyTypes;
       public object[] Args;

       public ViewConstructorProp(Type type) {
           Type = type;
       }
       
       public ViewConstructorProp(Type type, ViewType viewType) {
           Type = type;
           ViewType = viewType;
       }
       
       public ViewConstructorProp(Type type, ViewType viewType, Type[] argTypes, object[] args) {
           Type = type;
           ViewType = viewType;
           ArgTypes = argTypes;
           Args = args;
       }
   }
}
