// Stand-in for the Performance Optimization page of the POP feature module (see ../StandInPage.cs).
namespace POP
{
    public class PerformanceOptimization : CalsaLix.Modules.StandInPage
    {
        public PerformanceOptimization() : base(8, "Performance Optimization")
        {
        }
    }
}
