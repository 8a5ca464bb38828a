namespace Sidelines.App.Page.Info
{
    public class InfoTabHelp : Sidelines.App.Page.Base.ElroFenContentPage
    {
    }
}
