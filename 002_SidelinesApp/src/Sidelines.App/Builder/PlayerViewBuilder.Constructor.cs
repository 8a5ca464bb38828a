/*
 * Gives the player view builder page a parameterless constructor that passes fixed arguments to
 * its base page.
 */
namespace Sidelines.App.Builder
{
    public partial class PlayerViewBuilder : Page.Base.ElroFenContentPage
    {
        /// <summary>
        /// The body is empty, so the base constructor does all setup.
        /// </summary>
        public PlayerViewBuilder() : base(true, false)
        {

        }
    }
}
