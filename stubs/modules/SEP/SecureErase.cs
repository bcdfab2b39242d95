// Stand-in for the Secure Erase page of the SEP feature module (see ../StandInPage.cs).
namespace SEP
{
    public class SecureErase : CalsaLix.Modules.StandInPage
    {
        public SecureErase() : base(9, "Secure Erase")
        {
        }
    }
}
