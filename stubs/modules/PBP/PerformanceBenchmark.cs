// Stand-in for the Performance Benchmark page of the PBP feature module (see ../StandInPage.cs).
namespace PBP
{
    public class PerformanceBenchmark : CalsaLix.Modules.StandInPage
    {
        public PerformanceBenchmark() : base(5, "Performance Benchmark")
        {
        }
    }
}
