namespace Sidelines.App.DisplayManager.Base
{
    public abstract class ElroFenGridItemEntry : DmBase
    {
        public virtual bool HasData { get; set; }
    }
}
