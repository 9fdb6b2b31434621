/*
 * Connects .NET handlers to a COM object's OnDone event through a connection point. The
 * constructor keeps the source as a connection point container. The first add_OnDone finds the
 * connection point through Init, then each handler gets its own sink helper, advised on that point
 * and stored with its cookie. remove_OnDone unadvises the first helper whose delegate equals the
 * handler. When that was the last helper, it releases the connection point so a later add starts
 * fresh.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using COMTypes = System.Runtime.InteropServices.ComTypes;

namespace FMMediaUtilsLib
{
    internal sealed partial class IFMAutoCropEvents_EventProvider : IFMAutoCropEvents_Event, IDisposable
    {
        /// <summary>
        /// Set by the constructor, whose cast throws InvalidCastException if the object is not a
        /// connection point container.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one sink helper per added handler; it is null before Init and again after the last
        /// removal.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// A null value makes add_OnDone call Init first.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
    
        private void Init()
        {
            IConnectionPoint result = null;
            Guid GUID = new Guid(new byte[] { 209, 75, 232, 205, 175, 216, 169, 66, 160, 253, 87, 245, 186, 56, 148, 29 });
            m_ConnectionPointContainer.FindConnectionPoint(ref GUID, out result);
            m_ConnectionPoint = result;
            m_aEventSinkHelpers = new ArrayList();
        }
    
        public void add_OnDone(IFMAutoCropEvents_OnDoneEventHandler handler)
        {
            lock (this)
            {
                if ((m_ConnectionPoint == null))
                {
                    Init();
                }
                IFMAutoCropEvents_SinkHelper helper = new IFMAutoCropEvents_SinkHelper();
                int dwCookie = 0;
                // Insert the sink into the Connection Point.
                m_ConnectionPoint.Advise(helper, out dwCookie);
                // remove_OnDone later passes this cookie to Unadvise.
                helper.m_dwCookie = dwCookie;
                // Chain the local Event to the matching event defined in the Sink.
                helper.m_OnDoneDelegate = handler;
                // Save away the SinkHelper.
                m_aEventSinkHelpers.Add(helper);
            }
        }
    
        public void remove_OnDone(IFMAutoCropEvents_OnDoneEventHandler handler)
        {
            lock (this)
            {
                if ((m_aEventSinkHelpers != null))
                {
                    int numHelpers = m_aEventSinkHelpers.Count;
                    // Only the first matching helper is removed, so a handler added twice must be
                    // removed twice.
                    for (int Index = 0; (Index < numHelpers); Index = (Index + 1))
                    {
                        IFMAutoCropEvents_SinkHelper helper = ((IFMAutoCropEvents_SinkHelper)(m_aEventSinkHelpers[Index]));
                        if (((helper.m_OnDoneDelegate != null) 
                                    && helper.m_OnDoneDelegate.Equals(handler)))
                        {
                            m_aEventSinkHelpers.RemoveAt(Index);
                            m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // Release when the last sink is removed.
                            if ((numHelpers == 1))
                            {
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
        }
    
        // Class Constructors
        public IFMAutoCropEvents_EventProvider(object CP)
        {
            m_ConnectionPointContainer = ((IConnectionPointContainer)(CP));
        }
    
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
}

#pragma warning restore 1591
