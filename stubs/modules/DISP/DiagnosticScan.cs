// Stand-in for the Diagnostic Scan page of the DISP feature module (see ../StandInPage.cs).
namespace DISP
{
    public class DiagnosticScan : CalsaLix.Modules.StandInPage
    {
        public DiagnosticScan() : base(6, "Diagnostic Scan")
        {
        }
    }
}
