/*
 * Builds the Info tab as one container of sections: community links, a major-only summary of the
 * newest changes, an informal roadmap, an about text and a contact button. Each section pairs a
 * BoxHeader with framed content, and HugeAir spacing separates the sections. All four social links
 * go through CreateLink, which wraps a URL in a tap action that opens it with Launcher.
 */
using Sidelines.App.Extensions;
using Sidelines.App.Page.Base;
using Sidelines.App.Service;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Sidelines.App.Page.Info
{
    public class InfoTabInfo : ElroFenContentPage
    {
        public InfoTabInfo()
            : base(true, true)
        {
            // The back and tab settings match InfoTabChanges, so both pages return to the home
            // overview and belong to the same info tab group.
            Title = "Info";
            BackPage = App.Page.HomeTabOverview;
            TabContainer = App.Page.InfoTabContainer;

            // The changelog call asks for one version, major entries only and no version number,
            // and the link under it navigates to InfoTabChanges for the rest. In the social row,
            // the outer links get a margin only on their inner side and the middle two get both
            // sides. The Contact button opens a mail URI through Launcher.
            Container.Add(
                BigHeaderLabel("Info").TextHorizCenter(),

                BoxHeader("Communities",  ElroFenLink("users").FaSolid()),
                StackHorizontal.HorizCenter().Add(
                    CreateDiscordLink().AirRightMedium(),
                    CreateTwitterLink().AirRightMedium().AirLeftMedium(),
                    CreateInstagramLink().AirRightMedium().AirLeftMedium(),
                    CreateFacebookLink().AirLeftMedium()).ToSmoothFrame(),

                HugeAir,

                BoxHeader("New in this version", ElroFenLink("\uf5da").FaSolid()),
                new ChangelogService().CreateStackWithRecentChanges(
                    false,
                    false,
                    numFullVersions: 1,
                    includeVersionNumber: false,
                    majorOnly: true),

                ElroFenLink("View minor changes", () => App.Page.InfoTabChanges.NavigateTo())
                    .ToSmoothFrame(),

                HugeAir,

                BoxHeader("Roadmap - informal", ElroFenLink("map").FaSolid()),
                CreamLabel("The following are features and changes currently planned for development over the next months.",
                    false)
                    .ToSmoothFrame().AirBelowSmall(),
                RoadmapEntry("Convert 'The Pub' to a global pub everyone is in (can hide), and add support for a separate, private pub"),
                RoadmapEntry("In-app polls on SL development direction and more"),
                RoadmapEntry("Club-wide income & expenses view, including transfers"),
                RoadmapEntry("Summer '22: IOS support"),

                HugeAir,

                BoxHeader("About the developer", ElroFenLink("😬")),
                Label(
                    $"Hi 👋{Environment.NewLine}" +
                    $"I'm ElroFen, from Oslo, Norway.{Environment.NewLine}{Environment.NewLine}" +
                    $"I've been working in software development since 2006, however this is my very first app! 📱{Environment.NewLine}{Environment.NewLine}" +
                    $"Having enjoyed football management games a lot in the 90s myself, I've now set out to offer a different take on this genre, with some new ideas added in.{Environment.NewLine}{Environment.NewLine}" +
                    $"My aim is to make the game as fun as possible, easy to get into, offer something unique, and continually work to improve it 👍{Environment.NewLine}{Environment.NewLine}" +
                    $"I hope for SL to one day bring fun to thousands of managers, and to be able to work full-time on it.{Environment.NewLine}{Environment.NewLine}" +
                    $"If you like this game and want to support its development, please consider leaving a 5 star review, and introduce the game to your friends! 🍻😊🙏")
                    .ToSmoothFrame().AirBelowSmall(),

                SmallAir,

                Button("Contact me",
                () => Launcher.OpenAsync(new Uri("mailto:support@game.example")), 1500).AirBelow());
        }

        /// <summary>
        /// Gives each roadmap line the same frame and small bottom spacing as the intro label above
        /// it, so the entries stack evenly.
        /// </summary>
        private Frame RoadmapEntry(string text)
        {
            return Label(text)
                .ToSmoothFrame().AirBelowSmall();
        }

        /// <summary>
        /// The four social helpers differ only in label and URL. Each adds FaBrand and FontSize(22)
        /// on top of CreateLink, so a change to the shared look must be made here and in the three
        /// helpers below.
        /// </summary>
        private Domain.Controls.ElroFenLink CreateDiscordLink()
        {
            return CreateLink("Discord", "https://discord.example/invite").FaBrand().FontSize(22);
        }

        private Domain.Controls.ElroFenLink CreateFacebookLink()
        {
            return CreateLink("Facebook", "https://facebook.example/game-page/").FaBrand().FontSize(22);
        }

        private Domain.Controls.ElroFenLink CreateTwitterLink()
        {
            return CreateLink("Twitter", "https://twitter.example/gamehandle").FaBrand().FontSize(22);
        }

        private Domain.Controls.ElroFenLink CreateInstagramLink()
        {
            return CreateLink("Instagram", "https://instagram.example/gamehandle/").FaBrand().FontSize(22);
        }

        /// <summary>
        /// The Uri is built from href inside the tap handler, so a malformed string fails when the
        /// link is tapped rather than when the page is built. UpperSmall is applied to every link
        /// made here.
        /// </summary>
        private Domain.Controls.ElroFenLink CreateLink(string text, string href)
        {
            return ElroFenLink(text, async () => await Launcher.OpenAsync(new Uri(href))).UpperSmall();
        }
    }
}
