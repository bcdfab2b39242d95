// Stand-in for the Data Security page of the DSP feature module (see ../StandInPage.cs).
namespace DSP
{
    public class DataSecurity : CalsaLix.Modules.StandInPage
    {
        public DataSecurity() : base(11, "Data Security")
        {
        }
    }
}
