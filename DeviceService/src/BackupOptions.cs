/*
 * Defines backup category selectors as single-bit masks, so categories combine with bitwise OR and
 * are tested with AND; for example, camera roll plus contacts is 1 | 32 = 33.
 */
using System;

namespace DeviceService
{
	public class BackupOptions
	{
		/// <summary>
		/// Zero has no bit set, so OR-ing it into a mask changes nothing, and an AND test against
		/// it is always false.
		/// </summary>
		public static UInt32 BACKUP_SELECT_ALL = 0;

		public static UInt32 BACKUP_CAMERA_ROLL = (UInt32)1 << 0;
		public static UInt32 BACKUP_APP_PHOTOS = (UInt32)1 << 1;
		public static UInt32 BACKUP_APP_VIDEOS = (UInt32)1 << 2;
		public static UInt32 BACKUP_MESSAGES = (UInt32)1 << 3;
		public static UInt32 BACKUP_MESSAGE_ATTACHMENTS = (UInt32)1 << 4;
		public static UInt32 BACKUP_CONTACTS = (UInt32)1 << 5;
		public static UInt32 BACKUP_VOICEMAIL = (UInt32)1 << 6;
		public static UInt32 BACKUP_CALLHISTORY = (UInt32)1 << 7;
		public static UInt32 BACKUP_NOTES = (UInt32)1 << 8;
		public static UInt32 BACKUP_CALENDAR_REMINDER = (UInt32)1 << 9;
		public static UInt32 BACKUP_SAFARI_BOOKMARK = (UInt32)1 << 10;
		public static UInt32 BACKUP_APP_DOCUMENT = (UInt32)1 << 11;
		public static UInt32 BACKUP_VOICEMEMOS = (UInt32)1 << 12;

		/// <summary>
		/// Bit 13 is also used by BACKUP_MESSAGERS, so a mask holding it matches both names.
		/// </summary>
		public static UInt32 BACKUP_WHATSAPP = (UInt32)1 << 13;
		public static UInt32 BACKUP_TANGO = (UInt32)1 << 14;
		public static UInt32 BACKUP_VIBER = (UInt32)1 << 15;
		/// <summary>
		/// Bit 16 is also used by BACKUP_KIK_ATC, so a mask cannot tell the two apart.
		/// </summary>
		public static UInt32 BACKUP_KIK = (UInt32)1 << 16;
		//for incompitable with old kik gui
		public static UInt32 BACKUP_KIK_ATC = (UInt32)1 << 16;
		//for incompitable with old gui
		public static UInt32 BACKUP_MESSAGERS = (UInt32)1 << 13;
	}
}
