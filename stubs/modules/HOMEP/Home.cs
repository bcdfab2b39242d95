// Stand-in for the Home page of the HOMEP feature module (see ../StandInPage.cs).
namespace HOMEP
{
    public class Home : CalsaLix.Modules.StandInPage
    {
        public Home() : base(3, "Home")
        {
            AddButton("Details", RaiseShowDriveDetail);
            AddButton("Update", RaiseShowUpdate);
        }
    }
}
