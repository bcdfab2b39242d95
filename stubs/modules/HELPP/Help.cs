// Stand-in for the Help page of the HELPP feature module (see ../StandInPage.cs).
using CLI;

namespace HELPP
{
    public class Help : CalsaLix.Modules.StandInPage
    {
        public Help() : base(13, "Help")
        {
        }

        /// <summary>
        /// Raises the help indicator when the HELP feature has an update.
        /// </summary>
        protected override void OnDriveListScan(UIMPW.UIMPW_DeviceAndFeatInfo drivelist)
        {
            RaiseShowHelpUpdateIndicator(drivelist.m_featInfoList.Exists(f => f.m_feat.m_name == "HELP" && f.m_feat.m_updateAvail));
        }
    }
}
