namespace Sidelines.App.Domain.Enums
{
    public enum PlayerShirt
    {
    }
}
