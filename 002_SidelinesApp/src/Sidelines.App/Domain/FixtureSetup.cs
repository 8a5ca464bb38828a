/*
 * Immutable pairing of two team numbers for one fixture, fixed by the constructor.
 */
namespace Sidelines.App.Domain
{
    public class FixtureSetup
    {
        public int TeamNum1 { get; }
        public int TeamNum2 { get; }

        public FixtureSetup(int teamNum1, int teamNum2)
        {
            TeamNum1 = teamNum1;
            TeamNum2 = teamNum2;
        }
    }
}
