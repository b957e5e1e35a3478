/*
 * Exposes a native photo record, and optionally its album record, as managed values. Without a
 * photo record, type reads as 0, date and image size as 0, ID as -1 and the thumbnail as null.
 * FileSize is separate caller-set state, not read from the native record.
 */
using System;
using System.Runtime.InteropServices;

namespace DeviceService
{
    public class PhotoInfoWrapper
    {
        unsafe private Photos* m_PhotoInfo;
		unsafe private PhotoAlbum* m_PhotoAlbum;
		byte[] thumbnailData;
		ValueType fileSize;
        public unsafe IPhotoAlbumType PhotoAlbumType
        {
            get
            {
                if (this.m_PhotoInfo == null)
                {
                    // The literal 0 converts implicitly to the enum, giving its zero value.
                    return 0;
                }
                return (IPhotoAlbumType)m_PhotoInfo->type;
            }
        } 
		public unsafe ValueType DateCreated
		{
			get
			{
				return (m_PhotoInfo != null) ? m_PhotoInfo->date_created : 0;
			}
		}
		public unsafe ValueType ImageSize
		{
			get
			{
				return (m_PhotoInfo != null) ? m_PhotoInfo->image_size : 0;
			}
		}
		public ValueType FileSize
		{
			get
			{
				return fileSize;
			}
			set 
			{
				fileSize = value;
			}
		}
		public unsafe int ID
		{
			get
			{
				return (m_PhotoInfo != null) ? m_PhotoInfo->pid : -1;
			}
		}
		public unsafe byte[] ThumbnailData
		{
			get
			{
				if (m_PhotoInfo == null)
				{
					return null;
				}
				int length = m_PhotoInfo->thumbnail_size;
				// A zero-length thumbnail returns null rather than an empty array, unlike
				// AppInfoWrapper.Icon.
				if (length == 0)
				{
					return null;
				}

				// A new array is copied on each read and kept in thumbnailData, replacing the
				// previous copy.
				thumbnailData = new byte[length];
				Marshal.Copy(new IntPtr(m_PhotoInfo->thumbnail_data), thumbnailData, 0, m_PhotoInfo->thumbnail_size);
				return thumbnailData;
			}
		}

        unsafe public Photos* PhotoInfo
        {
            get { return this.m_PhotoInfo; }
            set
            {
                if (value != null)
                    m_PhotoInfo = value;
            }
        }

        unsafe public PhotoAlbum* PhotoAlbumInfo
        {
            get { return this.m_PhotoAlbum; }
            set
            {
                if (value != null)
                    m_PhotoAlbum = value;
            }
        }

        unsafe public PhotoInfoWrapper()
        {
            m_PhotoInfo = null;
			m_PhotoAlbum = null;
			thumbnailData = null;
        }
    }
}
