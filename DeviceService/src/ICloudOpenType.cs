using System;

namespace DeviceService
{
    /// <summary>
    /// The kinds of data whose cloud sync DeviceManager.IsICloudOpen checks.
    /// </summary>
    public enum ICloudOpenType
    {
        WebHistoryTable,
        CalendarTable,
        ContactTable,
        NoteTable
    }
}
