// Stand-in for the System Information page of the SCP feature module (see ../StandInPage.cs).
namespace SCP
{
    public class SystemInformation : CalsaLix.Modules.StandInPage
    {
        public SystemInformation() : base(12, "System Information")
        {
        }
    }
}
