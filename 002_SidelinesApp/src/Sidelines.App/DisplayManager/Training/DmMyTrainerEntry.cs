namespace Sidelines.App.DisplayManager.Training
{
    public class DmMyTrainerEntry : Sidelines.App.DisplayManager.Base.ElroFenGridItemEntry
    {
    }
}
