// Stand-in for the usage-report library: instead of sending each report, it appends it to
// WebLog.txt beside the running program.
using System;
using System.IO;

namespace WebLogWrapper
{
    /// <summary>
    /// What the user did, as the program reports it.
    /// </summary>
    public enum UserOperation
    {
        Toast_ClearTarget_Cancel,
        EventDevice,
        EventInfo,
        Event_Prepare_Info,
        Event_Source_Ready,
        Event_Source_Switches,
        Event_Unlock_Info_Yes,
        Event_Unlock_Info_No,
        Event_Start_Info,
        Event_All_Contents,
        Event_Contact_Move,
        Event_Messages_Move,
        Event_CallHistory_Move,
        Event_Notes_Move,
        Event_Calendar_Move,
        Event_Voice_Move,
        Event_Safari_Move,
        Event_Photo_Move,
        Event_Video_Move,
        Event_Music_Move,
        Event_Ringtone_Move,
        Event_EBook_Move,
        Event_App_Move,
        Event_Messages_Checked_No,
        Event_Messages_Checked_Yes,
        Event_PhotoCheck
    }

    public static class WebLog
    {
        private static readonly object sync = new object();

        public static void Send(UserOperation operation, string info)
        {
            lock (sync)
            {
                File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "WebLog.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + operation + " " + info + Environment.NewLine);
            }
        }
    }
}
