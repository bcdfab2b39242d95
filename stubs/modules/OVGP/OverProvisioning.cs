// Stand-in for the Over Provisioning page of the OVGP feature module (see ../StandInPage.cs).
namespace OVGP
{
    public class OverProvisioning : CalsaLix.Modules.StandInPage
    {
        public OverProvisioning() : base(7, "Over Provisioning")
        {
        }
    }
}
