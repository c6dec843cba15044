/*
 * Holds the parameters for navigating to a Flex extension point and resolves the server object the
 * navigation targets. Setting VimContext works out that object reference from the context's data
 * and raises Resolve, so handlers must be attached before the context is assigned. The context
 * path and extension ids are plain stored values.
 */
using System.Web;


namespace VpxClientCommon.NGC {
    public class FlexNavigationContext {
        #region Public properties
        public EvteTo.Vim.Ui.Framework.VimContext VimContext {
            get {
                return _vimContext;
            }
            set {
                _vimContext = value;
                // The previous reference is cleared first, so a null context leaves no reference
                // and raises no Resolve.
                _mor = null;
                if (null == VimContext) {
                    return;
                }
                VirtualInfrastructure.ManagedObject entity = null;

                // Each matching value overwrites the one before it, so with several entries of one
                // kind the last one enumerated wins.
                foreach (object o in VimContext.Data.Values) {
                    if (o is VirtualInfrastructure.ManagedObject) {
                        entity = (VirtualInfrastructure.ManagedObject) o;
                    } else if (o is EvteTo.VIClient.Plugins2.ManagedObjectReference) {
                        _mor = (EvteTo.VIClient.Plugins2.ManagedObjectReference) o;
                    }
                }
                // Without an explicit reference, the entity goes through NavHelper. When that
                // gives null, the root of the VcService inventory is used instead.
                if (_mor == null) {
                    VirtualInfrastructure.ManagedObject ctx = VpxClientCommon.Util.NavHelper.ContainedHostIfNonClusterCompRes(entity);
                    if (ctx == null) {
                        VmomiSupport.VcService vmodl = VimContext.Service as VmomiSupport.VcService;
                        if (vmodl != null && ctx == null) {
                            ctx = vmodl.Inventory.Root.ManagedObject;
                        }
                    }
                    if (ctx != null) {
                        _mor = VpxClientCommon.Util.NavHelper.ToManagedObjectReference(ctx);
                    }
                }

                // Resolve fires even when no reference could be found, so handlers must accept a
                // null ServerObjectReference.
                if (Resolve != null) {
                    Resolve(this);
                }
            }
        }
        public event ResolveDelegate Resolve;
        public string ContextPath {
            get {
                return _contextPath;
            }
            set {
                _contextPath = value;
            }
        }
        public string FlexExtensionId {
            get {
                return _extensionId;
            }
            set {
                _extensionId = value;
            }
        }
        public string FlexExtensionPointId {
            get {
                return _extensionPointId;
            }
            set {
                _extensionPointId = value;
            }
        }
        /// <summary>
        /// Read-only here, and only the VimContext setter assigns it.
        /// </summary>
        public EvteTo.VIClient.Plugins2.ManagedObjectReference ServerObjectReference {
            get {
                return _mor;
            }
        }
        #endregion

        #region Private fields
        private EvteTo.Vim.Ui.Framework.VimContext _vimContext;
        private EvteTo.VIClient.Plugins2.ManagedObjectReference _mor;
        private string _contextPath;
        private string _extensionId;
        private string _extensionPointId;
        #endregion

        #region public event method definitions
        public delegate void ResolveDelegate(FlexNavigationContext nav);
        #endregion
    }
}
