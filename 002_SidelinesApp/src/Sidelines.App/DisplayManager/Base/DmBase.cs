namespace Sidelines.App.DisplayManager.Base
{
    public abstract class DmBase : MvvmHelpers.ObservableObject
    {
    }
}
