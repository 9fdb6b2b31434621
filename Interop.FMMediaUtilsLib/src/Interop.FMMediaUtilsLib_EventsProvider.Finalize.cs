#pragma warning disable 465

namespace FMMediaUtilsLib
{
    internal sealed partial class IFMAutoCropEvents_EventProvider
    {
        /// <summary>
        /// Called by Dispose: unadvises every sink still connected and releases the connection point.
        /// </summary>
        public void Finalize()
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                    return;
                foreach (IFMAutoCropEvents_SinkHelper helper in m_aEventSinkHelpers)
                    m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }
    }
}
