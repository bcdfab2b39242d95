// Stand-in for the Drive Details page of the DDP feature module (see ../StandInPage.cs).
namespace DDP
{
    public class DriveDetails : CalsaLix.Modules.StandInPage
    {
        public DriveDetails() : base(4, "Drive Details")
        {
        }
    }
}
