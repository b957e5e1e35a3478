/*
 * Wraps a native track record for display and selection, adding managed selection and
 * list-position state of its own. Until a record is assigned through TractInfo, type, time length
 * and ID read -1 and size reads 0.
 */
namespace DeviceService
{
    public class MediaInfoWrapper
    {
        unsafe private tractInfo* m_pTractInfoInfo;
        private bool isSelected;

        /// <summary>
        /// Plain positions kept by callers; they start at 0 and are never derived from the native
        /// record.
        /// </summary>
        private int playListPos;
        private int tractListPos;

        public unsafe int MediaType
        {
            get
            {
                return (this.m_pTractInfoInfo != null) ? m_pTractInfoInfo->type : -1;
            }
        }

        public unsafe long Size
        {
            get
            {
                return (this.m_pTractInfoInfo != null) ? m_pTractInfoInfo->size : 0;
            }
        }

        public unsafe int Timelen
        {
            get
            {
                return (this.m_pTractInfoInfo != null) ? m_pTractInfoInfo->timelen : -1;
            }
        }

        public unsafe long ID
        {
            get
            {
                return (this.m_pTractInfoInfo != null) ? m_pTractInfoInfo->pid : -1;
            }
        }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set { this.isSelected = value; }
        }

        public int PlayListPos
        {
            get { return this.playListPos; }
            set { this.playListPos = value; }
        }

        public int TractListPos
        {
            get { return this.tractListPos; }
            set { this.tractListPos = value; }
        }
        unsafe public tractInfo* TractInfo
        {
            set
            {
                // Null is ignored, so a record once set stays until another non-null pointer
                // replaces it; the wrapper never frees it.
                if (value != null)
                    m_pTractInfoInfo = value;
            }
        }

        unsafe public MediaInfoWrapper()
        {
            m_pTractInfoInfo = null;
            this.isSelected = false;
        }
    }
}
