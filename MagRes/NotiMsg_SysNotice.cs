using System.Collections.Generic;

namespace MagRes
{
    /// <summary>
    /// The system notice that the drive service sends as JSON with an SCommand notice.
    /// </summary>
    public class NotiMsg_SysNotice
    {
        public List<SysNoticeItem> SYS_NOTICE { get; set; } = new List<SysNoticeItem>();
    }

    /// <summary>
    /// One notice: for every drive when COMMON is set, else for the drive of this model and serial.
    /// </summary>
    public class SysNoticeItem
    {
        public bool COMMON { get; set; }
        public string MODEL { get; set; }
        public string SERIAL { get; set; }
    }
}
