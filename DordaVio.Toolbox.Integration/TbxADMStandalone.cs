using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
  /// <summary>
  /// This class wraps <see cref="ITbxADM"/>.  It also manages creation and disposal of native
  /// resources which is essential for working in an autodesktop environment.  This must
  /// be created by the ADM class from which it is derived when a standalone or master instance
  /// is supported in the configuration.
  /// </summary>
  public sealed class TbxADMStandalone : TbxADM
  {
    /// <summary>
    /// Construction of the wrapper which manages the native instance.  This is used
    /// in the ADM implementation which can create and register the wrapper object.
    /// </summary>
    /// <param name="admObject">The ADM to be wrapped</param>
    public TbxADMStandalone(Object admObject)
      : base((ITbxADM)admObject, false)
    {
      // Registering with the shared state and adding to the instance map happen on every
      // construction.
      TbxADMSharedState.State.Register(this);
      m_nativeObject = (ITbxADM)admObject;
      // Dictionary.Add throws if this native object is already wrapped, so each native instance
      // has at most one wrapper.
      s_instances.Add(m_nativeObject, this);
    }

    /// <summary>
    /// Master instance creation.
    /// </summary>
    /// <param name="admObject"></param>
    /// <param name="reviewTools"></param>
    public TbxADMStandalone(Object admObject, out ReviewToolsDelegate reviewTools)
      : base((ITbxADM)admObject, false)
    {
      // The master is created only while no shared state exists; a second master attempt throws.
      if (TbxADMSharedState.Exists)
      {
        throw new InvalidOperationException("This method should only be called by the native ADM");
      }

      // Reading State here appears to bring the shared state into being before the master
      // registers with it.
      reviewTools = TbxADMSharedState.State.ReviewTools;
      // Only the master disposes the shared state, so it outlives every other wrapper that uses
      // it.
      m_isMasterInstance = true;

      TbxADMSharedState.State.Register(this);
      m_nativeObject = (ITbxADM)admObject;
      s_instances.Add(m_nativeObject, this);
    }

    /// <summary>
    /// Clean up the native resources.
    /// </summary>
    /// <param name="disposing">Whether the disposeable resources are being disposed.</param>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      if (disposing)
      {
        // Dropping the map entry and the field releases the managed references to the native
        // object before the forced collection below.
        s_instances.Remove(m_nativeObject);
        m_nativeObject = null;

        if (m_isMasterInstance)
        {
          TbxADMSharedState.State.Dispose();
        }

        // Collecting and waiting for finalizers makes unreachable runtime-callable wrappers
        // release their native references now rather than at some later collection.
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
    }

    /// <summary>
    /// Destructor.
    /// </summary>
    ~TbxADMStandalone()
    {
      Dispose(false);
    }

    /// <summary>
    /// Gets the actual TbxADM object which is a managed wrapper for the native ADM instance.
    /// </summary>
    /// <param name="admObject">The native dll instance.</param>
    /// <returns></returns>
    public static TbxADMStandalone Get(Object admObject)
    {
      // Throws KeyNotFoundException if the object was never wrapped or was already disposed.
      return s_instances[(ITbxADM)admObject];
    }

    /// <summary>
    /// The delegate to register the tools instantiated by the native dll.
    /// </summary>
    /// <param name="types"> 
    /// An enumeration of the fully qualified Tool Class names.
    /// Each is used to attempt to instantiate a <see cref="ITool"/> object.
    /// </param>
    public delegate void ReviewToolsDelegate(IEnumerable<String> types);

    private ITbxADM m_nativeObject;
    private bool m_isMasterInstance;

    private static readonly Dictionary<ITbxADM, TbxADMStandalone> s_instances
      = new Dictionary<ITbxADM, TbxADMStandalone>();
  }
}
