namespace Sidelines.App.DisplayManager.Base
{
    public abstract class ElroFenGridItemEntryCollection<T> : DmBase where T : ElroFenGridItemEntry
    {
    }
}
