/*
 * Exposes read-only views of a native app-list record reached through a pointer. While no pointer
 * has been assigned, the sizes read as zero and the icon as null.
 */
using System;
using System.Runtime.InteropServices;

namespace DeviceService
{
    public class AppInfoWrapper
    {
        unsafe private AppListInfo_t *m_AppInfo;

		public unsafe ValueType AppSize
		{
			get
			{
				return (m_AppInfo != null) ? m_AppInfo->app_size : 0;
			}
		}

		public unsafe ValueType DocumentSize
		{
			get
			{
				return (m_AppInfo != null) ? m_AppInfo->document_size : 0;
			}
		}

		public unsafe byte[] Icon
		{
			get
			{
				if (m_AppInfo == null)
					return null;
				// Allocates icon_size bytes and copies them from icon_data, so each call returns a
				// new array; a zero size yields an empty array.
				byte[] iconData = new byte[m_AppInfo->icon_size];
				Marshal.Copy(new IntPtr(m_AppInfo->icon_data), iconData, 0, m_AppInfo->icon_size);
				return iconData;
			}
		}

        unsafe public AppListInfo_t* AppInfo
        {
            set
            {
                // Null is ignored, so once a pointer is set it cannot be cleared through this
                // setter; the wrapper never frees it.
                if (value != null)
                    m_AppInfo = value;
            }
        }

        unsafe public AppInfoWrapper()
        {
            m_AppInfo = null;
        }
    }
}
