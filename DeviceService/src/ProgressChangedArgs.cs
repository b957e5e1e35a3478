/*
 * Progress event data: items and sizes done against their totals, plus the name of the file being
 * handled, all held as public mutable fields.
 */
using System;

namespace DeviceService
{
    public class ProgressChangedArgs : EventArgs
    {
        public Int32 CurrentCount;
        public Int32 TotalCount;
        public Int64 CurrentSize;
        public Int64 TotalSize;
        public String CurrentFileName;
    }
}
