namespace Sidelines.App.Domain.Tournament
{
    public interface ITeamVm
    {
    }
}
