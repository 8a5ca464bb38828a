namespace Sidelines.App.Service
{
    public class DataService : ServiceBase
    {
    }
}
