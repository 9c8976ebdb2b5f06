using System;

namespace LORVIVIO.UniversalLog.View
{
    /// <summary>
    /// Identifiers used by the universal log commands.
    /// </summary>
    public static class UniversalLogCommandIds
    {
        #region Static Member Data
        /// <summary>
        /// Filled on first read and never changed afterwards.
        /// </summary>
        private static Guid? m_contextMenu;

        private static object m_syncRoot = new Object();
        #endregion // Static Member Data

        #region Static Properties
        /// <summary>
        /// Gets the GUID that identifies the context menu.
        /// </summary>
        public static Guid ContextMenu
        {
            get
            {
                // The lock keeps concurrent first reads from racing on the nullable field.
                lock (m_syncRoot)
                {
                    if (!m_contextMenu.HasValue)
                    {
                        // Must stay fixed, since this GUID is what identifies the context menu.
                        m_contextMenu = new Guid("D91EFAAB-340A-49EB-AFB3-1D034B149804");
                    }

                    return m_contextMenu.Value;
                }
            }
        }
        #endregion // Static Properties
    } // LORVIVIO.UniversalLog.View.UniversalLogCommandIds {Class}
} // LORVIVIO.UniversalLog.View {Namespace}
