/*
 * Declares an announcement result type that has no members.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Announcement
{
    public class AnnouncementInfoOut
    {
    }
}
