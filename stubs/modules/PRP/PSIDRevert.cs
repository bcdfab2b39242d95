// Stand-in for the PSID Revert page of the PRP feature module (see ../StandInPage.cs).
namespace PRP
{
    public class PSIDRevert : CalsaLix.Modules.StandInPage
    {
        public PSIDRevert() : base(10, "PSID Revert")
        {
        }
    }
}
