/*
 * Builds a Xamarin.Forms StackLayout that lists the app's change notes, newest version first.
 * CreateStackWithRecentChanges resets the shared instance fields. AddChanges then replays a fixed
 * script of Version, Major and Minor calls that fill _changeEntries, and BuildStackOfChanges turns
 * that list into header views and note labels. Filtering happens in two stages. While the list
 * fills, Version and Minor use a running version count to drop older headers and minor notes and
 * to insert one 'Older notable changes' marker. While rendering, the marker, majorOnly and
 * includeVersionNumber decide what is shown. The view helpers it calls, such as StackVertical,
 * Label and BoxHeader, come through its content-page base class or imported extension methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sidelines.App.Domain;
using Sidelines.App.Domain.Controls;
using Sidelines.App.Extensions;
using Xamarin.Forms;

namespace Sidelines.App.Service
{
    /// <summary>
    /// Derives from a content page, yet its only public members are the constructor and
    /// CreateStackWithRecentChanges, which returns a layout built from this instance's fields.
    /// </summary>
    public class ChangelogService : Page.Base.ElroFenContentPage
    {
        /// <summary>
        /// Copied from the showOldUpdates argument on each build. BuildStackOfChanges reads it to
        /// decide whether to stop at the 'Older notable changes' marker or to keep rendering past
        /// it.
        /// </summary>
        private bool _showOldUpdates;
        /// <summary>
        /// Running count of Version calls made during the current AddChanges pass. It includes the
        /// call that adds the marker and the calls that add nothing. CreateStackWithRecentChanges
        /// resets it to 0. Minor compares it against the threshold, so it always describes the most
        /// recent Version call above the note being added.
        /// </summary>
        private int _numVersionsAddedNotesFor;
        /// <summary>
        /// Headers and notes in the order AddChanges adds them, so the first entry belongs to the
        /// newest version. CreateStackWithRecentChanges replaces it with a new list on every call
        /// and creates it before AddChanges runs. Major, Minor and Version all add to it and need
        /// it to exist.
        /// </summary>
        private List<ChangeLogEntry> _changeEntries;

        /// <summary>
        /// Number of newest versions whose header and minor notes are kept. The initializer value 4
        /// is overwritten with numFullVersions at the start of every CreateStackWithRecentChanges
        /// call, before AddChanges reads it.
        /// </summary>
        private int _numVersionsToShowEverythingFrom = 4;

        /// <summary>
        /// Passes two fixed flags to the base page constructor. No changelog data exists until
        /// CreateStackWithRecentChanges runs.
        /// </summary>
        public ChangelogService() : base(true, false) {}

        /// <summary>
        /// Replays the whole changelog as a script, newest version first. Each Version call starts
        /// a group, and the Major and Minor calls after it belong to that group until the next
        /// Version call. The order matters: Minor checks the count left by the latest Version call,
        /// and BuildStackOfChanges relies on the marker sitting after every fully kept group. A new
        /// version has to be added at the top so that it gets counter value 1 and is kept in full.
        /// </summary>
        private void AddChanges()
        {
            // First Version call, so the counter becomes 1. With numFullVersions 1 or more it adds
            // a normal header. With numFullVersions 0, the count 1 equals 0 + 1, so this call adds
            // the 'Older notable changes' marker instead of a header for this version.
            Version("Version 3.48", false);
            // Major notes skip the counter check, so the major notes of every version are stored.
            // Only the render step can hide them, by breaking at the marker.
            Major("Kit Designer beta is in! To be expanded on 👍 Create your kit at Club > Office. Click a manager name to see their Kit :)");
            Major("New option: include a player performance column at Squad > Roster");
            Major("Clicking a player's Rating will now display his Rating in all roles");
            // Minor notes in this group are kept when the counter (1) is at most numFullVersions,
            // that is, for any numFullVersions of 1 or more.
            Minor("Merits extended: Strategist and Ultimate Strategist");
            Minor("New option: Data view: highlight line-up players (in cream color)");
            // Dropped minor notes leave no trace in the list, so no placeholder or count of hidden
            // notes is shown for a group.
            Minor("Market: gray out player names on realizing they are no longer for sale");
            Minor("Added Energy regen rate info to its tooltip");
            Minor("Club > Office > Wage Budget (?) now also shows the match wage of your current line-up and also explains benched players are not paid in full.");
            Minor("Player performance colors slightly adjusted (4 a bit greener, fully green at 7 instead of 8)");
            Minor("Added a Custom Rating setting that weights Custom Rating by role mastery. Default ON, mirroring the behavior of (default) Rating since v3.47");
            Minor("Added season length info to League (?)");

            // Counter 2. This adds a header for numFullVersions 2 and above. For numFullVersions 1
            // the marker goes in here, and the minor notes below are then dropped because 2 is
            // greater than 1.
            Version("Version 3.47", false);
            Major("A player's Rating is now set to the highest of the 4: (Gk Rating * Gk mastery %), (Def Rating * Def mastery %), ...");
            // Kept for numFullVersions 2 or more, since the counter is 2 while these notes are
            // added.
            Minor("Player Rating tooltip updated");
            Minor("AI-1000: always show self in the high score list if Score > 0");
            Minor("New pub option: Hide system texts (sponsorships completed, challenge streaks, stadium announcements...)");
            Minor("New pub option: Hide match pop-ins (matches playing now and their results)");
            Minor("Added a Custom Rating setting that enables shrinking the Custom Rating by the total allotted importance");

            // Counter 3. With a threshold of 4 this version still gets its header and all of its
            // minor notes.
            Version("Version 3.46", false);
            // With numFullVersions 1 this major note is kept in the list but appears only under
            // the marker. It renders only when showOldUpdates is true, because no header for this
            // version exists.
            Major("Pub: pub chat has been rebuilt and should perform better than the previous version.");
            Minor("Pub: new menu button: Toggle auto-scroll to bottom on new message - possibly useful when scrolling up to catch up.");
            Minor("Find match: added a more info icon (?) next to 'Looking for opponent' when looking for a match");
            Minor("Match: defenders outskilling their opposition are now better at not causing a penalty yielding tackle");
            Minor("Match: scoring (shot or header) from a well delivered corner is now significantly more likely");
            Minor("Match history: fixed an issue sometimes causing the Match History page to not refresh and display your latest tournament match");

            // Counter 4, the last fully kept group when numFullVersions is 4. Neither early-return
            // branch in Version fires (4 is not above 4), so the header is added, and Minor keeps
            // notes because 4 <= 4.
            Version("Version 3.45", false);
            // This version's only note is major, so it still shows when majorOnly is set.
            Major("Pub: new menu button: View chat history");
            
            // Counter 5. With numFullVersions 4 this call adds the marker rather than a '3.44'
            // header. The three minor notes below are dropped because 5 > 4, so nothing of this
            // version survives. With numFullVersions 5 or more it gets a header. If majorOnly is
            // also set, that header renders with nothing under it, because every note in this
            // group is minor.
            Version("Version 3.44", false);
            // Kept only while 5 <= numFullVersions.
            Minor("Merits: New stat 'Completed'. Tracks the % of non-repeatable merit ranks you've completed.");
            Minor("New pub option: adjust the number of chat entries displayed in the pub widget at Home");
            Minor("Fixed overeager @mention support when (very) partial match");

            // Counter 6. Once the marker has been added at counter numFullVersions + 1, later
            // Version calls like this one return without adding anything. The major notes below
            // therefore join the list under the marker with no version label of their own.
            Version("Version 3.43", false);
            // Major notes added after the marker form the 'older notable changes' section, which
            // appears only when showOldUpdates is true.
            Major("New feature: D1 season missions. Check out league season rewards for more info!");
            Major("New D1 season end cash and token rewards");
            // Minor notes here need numFullVersions of at least 6.
            Minor("Market now displays the base wage a player has, instead of his current, sometimes discounted, wage. Does not affect players for sale before this change.");
            Minor("Corrected missing tracking of some player stats in matches vs AI-1000");
            Minor("Match: 2 new post-match options (take effect next match end)");
            Minor("Match: player view can now show the opposing team post-match");
            Minor("Added Instagram link to Info - Communities");
            Minor("Lowered token costs for renaming things");
            Minor("Added confirmation of hastened training sessions (token cost). Can be toggled on the Options page.");
            Minor("Player popup: sell/sack links are now yellow instead of gray also when these actions cannot be performed");
            Minor("The pub 'Beginner's Hangout' is now known as simply 'The Pub'. Support for a separate private pub to be added in a future update.");
            Minor("Pub friendlies: A 'p' has been added to the result to indicate the match was won by shootout");
            Minor("Updated the IP requirements text to make it more clear that ending any season without promoting while in D6 or better disables IP (including short seasons post-IP)");

            // Counter 7. This group holds a single minor note, so once the group is past the
            // threshold it adds nothing to the list at all.
            Version("Version 3.42", false);
            Minor("Minor adjustments. Merry Christmas :)");

            // Counter 8.
            Version("Version 3.41", false);
            // The text is joined from interpolated pieces whose only interpolated value is
            // Environment.NewLine. Each pair of them leaves a blank line between paragraphs inside
            // a single note label.
            Major("Goalkeepers now display the number of clean sheets and shot % stopped instead of assists and goals scored." +
                  $"{Environment.NewLine}{Environment.NewLine}" + $"+1 clean sheets requires 60+ mins on the pitch without conceding, in a league match.{Environment.NewLine}{Environment.NewLine}" +
                  $"Stat tracking started 20 Dec.");
            // Plain concatenation with Environment.NewLine gives a two-line label, the same result
            // as the interpolated form used elsewhere.
            Major("Notifications are back!" + Environment.NewLine + "Control which to receive at the Options page.");
            Minor("New option: Roster - show full names");
            Minor("New option: Roster - show extra roles");
            Minor("The Options page has received a facelift");
            Minor("Stadium seat quality is now stadium quality");
            
            // Counter 9. This group has only minor notes, so below numFullVersions 9 it disappears
            // entirely.
            Version("Version 3.40", false);
            Minor("Data view (squad > roster): Added career assists");
            Minor("Data view (squad > roster): Added career goals scored");
            Minor("Reduced memory usage to increase stability on some devices");
            
            // Counter 10, so numFullVersions must be at least 10 for this header and its minor
            // notes to appear.
            Version("Version 3.39", false);
            Major("The average length of matches has increased by ~15%. This aims to slightly reduce the effect of good/bad luck on the end result, and improve player performance evaluation. It also allows skilled GKs to save more shots, without plummeting the total goal count.");
            // Stored for every numFullVersions. Whether it is visible depends on this group being
            // kept in full or on showOldUpdates being true.
            Major("Teams exceeding Score 800 in D1 now meet gradually stronger AI managed teams when no human opponent is looking for a match. These teams do not initiate matches or join tournaments.");
            Minor("Added a career matches view to Squad > Roster > Data view");
            Minor("Match: a team's league rank is now only displayed if top #25. Low rank teams are commonly interpreted as weak. Very often, the low rank is instead due to few season matches played.");
            Minor("Relegation now requires Score -1 or lower (was 0 or lower). This prevents relegation by vacation.");
            Minor("Market listing prices can again be entered manually, if desired");
            
            // Counter 11.
            Version("Version 3.38", false);
            Major("Find match: New algorithm for finding a suitable opponent. Results in a smoother league table climbing, especially in D1.");
            Major("AI-1000: Ensuring 100% player energy is no longer necessary in this game mode");
            Major("New merit: Inspired");
            Major("New merits: Cyberneticist, and Terminator (progress before AI Team 7 unknown)");
            Minor("Penalties: Intuition is now an important skill to succeed, and even more so in shootouts");
            Minor("New AI-1000 challenge stats at Club > Office (not retroactive)");
            Minor("New sponsorship stats at Club > Office (not retroactive)");
            Minor("New misc stat: Club founded date");
            Minor("Players with a Raise will now only progress toward a free Raise reset when actually given match time");
            Minor("Sacking a player no longer requires his Raise, if any, to first be reset");
            Minor("The internet connection down warning can now be dismissed");
            Minor("Your last 25 opponents, up from 20, are now deemed undesirable opponents when looking for a match");
            Minor("Match: a team's league rank is now only displayed if top #250");
            Minor("Updated short position names to be less CM2 inspired 🤓");
            // The escaped quotes become literal quote marks in the displayed text.
            Minor("Improved Tutorial and added an \"I'm stuck\" button");

            // Counter 12.
            Version("Version 3.37", false);
            Major("New merit series: Huge Gains");
            Major("Match reports now include a link to watch the replay");
            Major("Passing: The effect of each skill point has been reduced by ~12%");
            Major("Sell player: listing price can now be selected with a smooth slider that also remembers your last used markup");
            // A long note stays one label; the label wraps it, and no line breaks are inserted in
            // code.
            Major("League and Tournament group stage: When two teams have the same Score or points, the team with the better average goal difference is ranked higher. If still equal, the team with more goals scored is ranked higher.");
            Minor("Improved Match performance");
            Minor("Updated the Match History page UI");
            Minor("Replaced the native semi-styled button with a new custom made button");
            Minor("Doubled the rewards of the 'Rising to the top' D1 challenge");
            Minor("The assistant can no longer recommend a ticket price above the maximum allowed ticket price");
            Minor("AI-1000: hitting 'Play next match' when your team is not ready will now specify what's wrong");
            Minor("The Tournament page now has buttons to view the prev/next group/branch");
            
            // Counter 13.
            Version("Version 3.36", false);
            // One major note with two blank-line breaks. Because it goes through Major, it is
            // stored no matter where the counter stands.
            Major($"Each level of Raise now increases wage by 12.5% (was 10%).{Environment.NewLine}{Environment.NewLine}The effect of this is negligible on small raises, but makes a huge raise like +100% perf twice as costly.{Environment.NewLine}{Environment.NewLine}The goal is for Raise to remain a valuable tool, particularly for players with ideal skills, while at the same time not undermining the value of developing a strong 'real' player");
            Major("Raises can now be reset early, at a (significant) cost equal to the remaining (raised) wages.");
            Minor("Pub: When a friendly starts, its timestamp is updated (from: invited, to: started). This will now also cause the box to move on the timeline.");
            Minor("Pub: The option 'Disable Pub streaming of my matches' no longer affects friendlies (caused those friendlies to not be watchable)");
            Minor("Match: Fixed bronze star incorrectly showing for new managers during matches, when playing away");
            
            // Counter 14. A group with a single minor note, like 3.42, vanishes once it is past
            // the threshold.
            Version("Version 3.35", false);
            Minor("The likelyhood of a midfielder or attacker going for a long shot now also depends on their instructed Playstyle. Likelyhood greatly reduced while Defensive, unchanged at Balanced and very slightly increased while Offensive.");
            
            Version("Version 3.34", false);
            Minor("Improved the new manager experience on smaller screens, and tweaked the tutorial.");
            Minor("New screen shown when one can't boot the game. Replaces the maintenance screen.");

            // Counter 15.
            Version("Version 3.33", false);
            // A sub-release label written inside the note text shares its group's counter. It has
            // no Version call of its own, so it is kept or dropped with the rest of 3.33's minor
            // notes.
            Minor("3.33b: Optimizations for screens with viewports less than 820px wide");
            Minor("Reduced the amount of penalties by 10%");
            Minor("AI-1000: hidden high score now lasts for 36 hours");
            Minor("AI-1000: 'view team' now also reveals its playstyle");
            Minor("Added a notification for internet connection down");
            Minor("The initial player selection wrap-up process now patiently waits if server maintenance is ongoing");
            Minor("Added tags to the manager popup. Current tags: mvp, 5k/10k d1 score, SL manager for X years");
            Minor("Options: delete account now has a countdown before enabling, and a way to provide some feedback");
            Minor("The 'Match Day' tab is now named 'Find Match'");
            Minor("Find Match: the 'Low energy!' info box now only shows up for teams with less than 100 Score in their division, unless they are top #5 or in D1");
            Minor("Pub has a new option: Hide manager joins");
            Minor("Shaved ~1.5s off the average startup time");

            // Counter 17.
            Version("Version 3.32", false);
            Major("Rebuilt the Assistant page with new architecture");
            Minor("The very first scouting mission now takes 10 minutes");
            Minor("Fixed Bronze star incorrectly showing for new managers during matches");

            // Counter 18.
            Version("Version 3.31", false);
            Major("Re-introduced support for minimizing the app");
            Minor("AI-1000: For teams with the same Score, the team with more total goals for is ranked higher. If still equal, the team that first achieved this Score is ranked higher.");
            Minor("Instant Promotion now grants 3x rewards (was 4x)");
            Minor("Exiting the app with the Back button now requires a double-tap on Back, from Home");
            Minor("Updated the Vitality tooltip to describe it as similar to Age");
            Minor("Added info on not stacking to the info box of repeatable merits");
            Minor("Added a 'Home' navigation button to the 'Claim all pending merit rewards' popup");
            Minor("Increased the minimum bar width in Data View and in the player historic performance view, to reduce occurences of dark text on a dark bg");

            // Counter 19.
            Version("Version 3.30", false);
            Minor("Season end: 'D1 Rising' progress + target now resets on season start for the first 5 seasons in D1");
            Minor("Tournament: fixed a cause of no match stream");
            Minor("Tournament: fixed a cause of negative ticket income in the endgame (!)");
            Minor("Android 11 optimizations");
            
            // Counter 20.
            Version("Version 3.29", false);
            Minor("AI-1000: It's now possible to actually spend awarded stadium upgrades :)");
            Minor("AI-1000: 1 Inspiration is now awarded per 0.2 Score instead of per 0.5, for rank #4 and out");
            Minor("AI-1000: High score 'score achieved at' texts now update periodically");
            Minor("AI-1000: High score can now show special manager stars (pink, purple and a certain Geordie)");
            Minor("AI-1000: Rating Normalization now uses the Rating each player has in his effective match role (based on shirt and formation), updated on change (e.g. due to match rule based formation change)");
            Minor("AI-1000: Minor UI tweaks and info text edits");
            Minor("Stability and performance improvements");

            Version("Version 3.28", false);
            Minor("AI-1000: Countdown timers now update periodically");
            Minor("AI-1000: Matches no longer cost energy - but the Energy level of each player at kick-off still affects their performance");
            Minor("Inspiration's effect is now doubled in your first league match win of the day");

            // Counter 22.
            Version("Version 3.27", false);
            Major("New feature: The AI-1000 Challenge! Visit Home > Feats to try out this new game mode and put your optimization skills to the test!");
            Major("New passive ability: Inspiration! Inspiration grants one of your players a chance to gain a talent increase on winning a league match!");
            Minor("Instant Promotion: the 'Club has promoted every season' requirement now also ignores any missed D7 promotions");
            Minor("Performance improvements");

            Version("Version 3.26", false);
            Major("A new widget for D1 managers has been added to the Home screen. This widget tracks and rewards D1 league participation, and explains some key differences in D1 compared to lower divisions.");
            Minor("Player comparison now works across roles");

            // Counter 24.
            Version("Version 3.25", false);
            Major("League matching will prefer to not match D8 managers with vastly superior teams. Previously, this applied to all divisions.");
            Major("League matching will prefer to not match D1 managers in their first / second D1 season with very / mega superior teams, respectively.");
            Major("League: Fans of clubs in their 1st / 2nd / 3rd D1 season are 90% / 60% / 30% more loss tolerant (reduced attendance loss caused by low recent win rate)");
            Minor("New UI for renaming players");
            Minor("New UI for listing players for sale");
            Minor("Match: Teams are significantly less likely to acquire multiple injuries + suspensions in the same match");
            Minor("Match rule designer: the 'or more' link has received an icon, making it easier to notice its existence");
            Minor("Ticket pricing: underpricing can now ameliorate the negative effect on attendance a low win rate or using the B team can have");
            // The escaped quotes become literal quote marks around the name in the label.
            Minor("Scouting: \"Neymo\" and other super talents are now more developed");
            Minor("Info: Added Facebook link - thanks Bolt!");
            Minor("Info: New FAQ item: Should ticket sales cover wages?");
            Minor("Spotlight: your own record will now fade from the light if its data becomes stale (3 days old)");
            Minor("Made the information on Economy Rating clearer");
            Minor("Immediate Promotion renamed to Instant Promotion");
            Minor("Made an often-missed IP requirement harder to miss");

            Version("Version 3.24", false);
            Minor("Stability improvements");
            Minor("Premium now shows up at Club > Accountant after 1 match has been played, no longer requiring 20 matches played or 'Get premium' clicked somewhere.");

            // Counter 26.
            Version("Version 3.23", false);
            Minor("Info page: Added what's new in the current version here. The rest of the changelog moved to its own tab to the left.");
            Minor("Info page: Added roadmap and 'about the developer'");

            Version("Version 3.22", false);
            Major("A new Info page has been added. This page is in development, more content will be added to it over time.");
            Minor("Added a wage view to Squad > Roster > Data view");
            Minor("Match: Minimum match speed halved");
            Minor("Match: Find match will be unavailable when it's less than 3 minutes to the next maintenance window");
            Minor("Market: Minimum player (default) Rating has been added to the 'more filters' section of the Player Market");
            Minor("Pub: doubled the amount of older messages loaded when clicking 'View older'");
            // The $ prefix has no placeholders, so the string is displayed exactly as written.
            Minor($"Pub: In the manager view opened by clicking a manager in the Members list, a clickable @ has been added, that will insert their name in the chat input box");

            // Counter 28.
            Version("Version 3.21", false);
            Major($"Players may no longer be listed on the market below 50% or above 200% of their suggested price");
            Minor("The tournament information box (?) is now also accessible outside of tournaments, from the widget");
            Minor("Market: the minimum skill value is now 10, up from 1");
            Minor("Had a word with overeager refs, resulting in roughly a halving of the amount of yellow cards being shown");
            Minor("Find Pub now uses the new design for each pub listed, including the new pub Activity information");
            Minor("Maintenance page: show a lot more detailed error info + suggestions when the app isn't getting the expected data and fails to start.");
            Minor("Requests from the app to the game server will now be retried up to 5 times with increasing delay, instead of immediately failing and presenting the Maintenance page. This should make unstable network connections a little less problematic.");
            Minor("Fixed post-match screen showing 1 more injury or ban length than correct");
            Minor("Fixed a cause of Merits (!) displaying when there was no merit that could be claimed");
            // Another sub-release label inside a minor note. It belongs to the 3.21 group and
            // follows that group's threshold.
            Minor("3.21b - fixed it in a less stupid way");

            // Counter 29. The counter counts calls, not version numbers, so going from 3.21 to
            // 3.18 advances it by exactly one.
            Version("Version 3.18", false);
            Major("New managers now automatically join 'The Pub'");
            Major("Players injuries are now sometimes more severe and result in a longer injury period. The average length of this period increases the lower the player's Strength is, compared to his other skills.");
            // Built from several interpolated pieces. The only interpolated value is
            // Environment.NewLine, which splits the text into separate lines within one major
            // note.
            Major($"Yellow cards have been added to league and tournament matches.{Environment.NewLine}Not active for managers with less than 100 league matches played.{Environment.NewLine}" +
                  $"Upon accumulating 10 yellow cards, " +
                  $"a player is banned from all matches until another 2 league matches have been played.{Environment.NewLine}" +
                  $"Red and double yellow card (sent off) may be added in a future update.{Environment.NewLine}" +
                  $"Intuition reduces the likelyhood of going for an ill-timed tackle, while Tackling (and opponent Strength) reduce the likelyhood of it ending up nasty.");
            Major("'Skills view' (Squad > Roster) is now 'Data view', and can also display yellow card status for all of your players");
            Minor("Player skill bars in orange will now visually max out at 95% full instead of 100%, to reduce the impression that a skill is maxed out and can not be improved further");
            Minor("The list of open pubs now displays the activity level of each pub. Activity is equal to the number of chats posted in the last 5 days.");
            Minor("New privacy option: Don't post my matches (or their results) to my Pub for live streaming");
            Minor("Match: also display each team's last 3 league results (WLD)");
            Minor("Match initialization speed improved");
            Minor("Match History now displays the half-time score for new matches. Matches played before this change will display 0 - 0.");
            Minor("Tutorial: The accountant's offers are now unavailable until the first match has been played");
            Minor("Tutorial: Auto-assign line-up is now unavailable until 4 shirts have been manually assigned, to not get in the way of learning how to assign shirts");
            Minor("When acquiring the first two new players, a tip on how to get those players into the starting line-up is displayed");
            Minor("Reprimanded the tape guy for sometimes finding the wrong tape after asking 'Watch the replay of your last tournament match?'");
            Minor("Fixed a bug in match reports where each player's current shirt number and injury status were used in place of actual post-match values. This fix is unfortunately not retroactive.");

            // Counter 30.
            Version("Version 3.17", false);
            Major("Players with a salary Raise can no longer be sold before their Raise is reset. This is to avoid an exploit.");
            Minor("Pub: tightened pop-ins, made the background darker and added a 'close' action for when they are in the way of the 'view older entries' link");
            Minor("Match should now better remember which view (stats or player) to show at the start of a match");
            Minor("Fixed a potential source of startup slowness caused by (rare) waiting for Google Play Store products including premium and token offers. Instead, these data will arrive when they arrive and the Accountant will have no offers in the meantime.");
            Minor("The purchase process for tokens or Premium now better inform the manager what's going on, and what to do (retry in 5 minutes - no payment info will be asked for), when Google cannot immediately approve the payment method but instead states 'Payment pending'");
            Minor("The purchase process for tokens or Premium now better inform the manager what to do if a purchase approves at Google but fails to process by Sidelines (retry in 5 minutes - no payment info will be asked for, and if there is still a problem (super rare), contact support@studio.example so I can manually fix it asap");

            // Counter 31.
            Version("Version 3.16", false);
            Minor("The app and the maintenance screen can now distinguish between game server unavailable and device connection down");
            Minor("Matching: your last 20 opponents, up from 6 via 10, are now deemed undesirable opponents when looking for a match (server update mid August)");
            Minor("Match should be able to load faster, by not actively waiting for the player view to finish initializing before pre-match chatter is over");
            Minor("Match: The 'enable goal vibrations' option has been moved from the general Options page to the match specific options popup (the top-right cog available during match)");
            Minor("Match: a new match option has been added: 'Disable goal flashing'");
            Minor("Match: friendlies are now played at the inviter's stadium");
            Minor("Match: fixed a bug in the player view, where clicking on a player name would look-up and show the info for the first player that had that shirt that match, disregarding any substitutions");
            Minor("Pub does less work in the background, instead queueing updates until one enters. The pub widget @ home is not affected by this change.");
            Minor("Pub: added avoid double-click mechanism to Pub 'Watch' links");
            Minor("League table: Season matches played count has been added to the season score popup (on clicking a team's score on the League tab)");
            Minor("When clicking someone else's player that is listed for sale, the 'listed for' status text now also displays the price");
            Minor("Added a tip that players below 60 rating can still be sacked, to the popup that informs that players with a Rating of less than 60 can not be listed for sale on the market.");
            Minor("The 'Time is of the essence' merit is no longer displayed to D1 teams");

            // Counter 32.
            Version("Version 3.15", false);
            Major("Match now has a new player & possession view! Note that this view is not meant to display live player movement (yet).");
            Major("The Pub has been rebuilt and offers better performance, stability, some UI updates as well as a couple of new settings");
            Major("The match engine has received several updates that improve the flow of play and reduce the number of unlikely interactions");
            Minor("Match settings has a new slider controlling the opacity of the player view arrow");
            Minor("Spotlight: Division position is now displayed for those top 25 in their division");
            Minor("League matching: your last 10 opponents, up from 6, are now deemed undesirable opponents when looking for a match");
            Minor("Added fan club change to match history by request. Note that fan club development depends on recent matches, not just the very last match!");

            // Counter 33.
            Version("Version 3.13", false);
            // Two blank-line breaks come from the interpolated Environment.NewLine pair placed
            // between the two plain string parts.
            Major("Got your own opinion on what the important skills in each role are? Click the Rating link on one of your players and check out 'Custom Rating'!" +
                  $"{Environment.NewLine}{Environment.NewLine}" +
                  "Custom Rating is displayed everywhere in the app, instead of the default Rating, allowing you to quickly determine the overall skill of any player according to your own definition!");
            Minor("New merit: Customizer");
            Minor("A new mystery merit has been added");
            Minor("Fixed player swipe order on Squad > Training");
            Minor("Training results now scale higher and more linearly with increasing trainer skills and camp bonus (on average). Increases may fluctuate more short term.");
            Minor("Manager Rank merits now also require their predecessors (e.g. Gold requires Silver)");

            // Counter 34.
            Version("Version 3.10", false);
            Major("Rebuilt the Training, Stadium, Accountant and Office pages for better performance and stability");
            Minor("Rebuilt the Sponsor Challenge widget for better performance and stability");
            Minor("Tournament winner and runner-up cash prizes have doubled");
            Minor("Season end cash prizes greatly increased in D1 - D4, increased in D5 - D6 and slightly reduced in D8");
            Minor("Unavailable/locked Options are now grayed out instead of invisible");
            Minor("Roster: when swapping a bench/reserve with a player in the line-up, or vice versa, if the player that was in the line-up had any extra roles (captain, penalties, corners), those roles are also transferred to the new player in the line-up.");

            // Counter 35.
            Version("Version 3.08", false);
            Major("The Roster tab has been rebuilt from scratch and now offers better performance");
            Minor("New version available toast: Added a tip/workaround for a Play Store bug where its Update button is not showing despite an update being available");
            Minor("Unfathomably skilled skill trainers have just completed the Sidelines Advanced Trainer Academy with top merits and are ready to get hired!");
            Minor("The Rating formula has been adjusted. (Rating does not directly affect match performance)");
            Minor("Fixed an issue where a short @mention match was used in favor of a stricter match");
            Minor("Fixed missing match texts in v3.06");

            // Counter 36.
            Version("Version 3.06", false);
            Major("Roster: Skills view can now filter on player position");
            Minor("The accountant now provides more division appropriate cash offers");
            Minor("Raise is now a 5% performance increase (up from 2.5%) for a 10% wage increase");
            Minor("Home: tournament widget will try to hide future fixtures that reveal the outcome of your last tournament match if you haven't seen it yet");
            Minor("Home: tournament widget now automatically reveals the winner and runner-up after the tournament final has been watched live");
            Minor("Home: training status now displays remaining rest time instead of the per player hasten training cost");
            Minor("Training: Hasten training now costs 10t per joining player, per hour left of rest, but no training session will total more than 100t. (Non-hastened training sessions are always free)");
            Minor("Training page: the 'Hasten' value is now the total cost for the current training setup, instead of the per player cost");
            Minor("The Match History tab can now display wages and ticket sale values exceeding +-2.1b");
            Minor("Player Rating and skill (tackling, passing...) caps increased to 30 000");
            Minor("League home game attendance drops significantly more than before for teams with 60% or more losses last 15 league matches. This is to avoid an exploit.");

            // Counter 37.
            Version("Version 3.00", false);
            Major("Spotlight, League and parts of Home have been rebuilt from scratch and now offer better performance");
            Minor("The Rating formula has been adjusted somewhat. (Rating does not directly affect match performance)");
            Minor("Find Match: the popup about missing corner taker, penalty taker or captain now has a link to the Tactics page");
            Minor("3 goals in a match by the same player is again considered a hat-trick, also when not consecutive. 6/9 goals are recorded as 2/3 hat-tricks");

            // Counter 38.
            Version("Version 2.94", false);
            Minor("The smoothness mode added in v2.90 now has an indicator " +
                  "\u00A0•••\u00A0" + Environment.NewLine + "The indicator itself can be hidden on the Options page if desired." + Environment.NewLine + "The indicator is always hidden on select pages.");
            Minor("New 'new version' notification");
            Minor("The player historic performance popup has received an info box (?)");
            Minor("Skills view: Performance has also received this info box");
            Minor("The match report info box (?) now piggybacks on the above info box using a 'read more about player performance' link. Infception.");
            Minor("Tutorial improvements");
            Minor("Economist merits for divisions one has not reached yet are now hidden");
            Minor("Fixed a possible cause of merit-dependent functionality resulting in a crash");

            // Counter 39.
            Version("Version 2.91", false);
            Minor("Fixed Match Report not properly removing old reports before showing a new one");

            // Counter 40.
            Version("Version 2.90", false);
            Minor("It's now easier to greet new pub members!");
            Minor("New toast/non-intrusive notification mechanism");
            Minor("New, global incoming maintenance (or other alerts) head-up display");
            Minor("Find match is more responsive");
            Minor("Popups open and close quicker");
            Minor("Simplified Instant Promotion info");
            Minor("The app now shuts down when minimized, and when the screen is locked.");
            Minor("Smoothness mode: The app now delays (for 1-2 seconds) fetching new data and updating the UI when interacting with the UI, to reduce stutter.");

            // A range label is only text. The call counts as a single version for the threshold,
            // so counter 41.
            Version("Version 2.87 - 2.89", false);
            Minor("Performance and stability improvements");

            Version("Version 2.86", false);
            Major("Market now remembers your search between visits");
            Minor("Market has received a reset search button");

            // Also a range label counted as one version, counter 43.
            Version("Version 2.83 - 2.85", false);
            Minor("Performance and stability improvements");

            // Counter 44.
            Version("Version 2.82", false);
            Major("League: continued on the work from 2.81 on less random matching. Matching now prefers to match teams with similar league scores, rather than similar line-up strengths");
            Minor("Spotlight now always includes your own spotlight record");
            Minor("The merit score formula has been adjusted to be less exponential");
            Minor("Instant Promotion: the 'Club has promoted every season' requirement now ignores any missed D8 promotions");
            Minor("A new message regarding club economy now appears for clubs with an Eco rating of 30 or lower (max once per 30 days)");
            Minor("The first non token free training run now has a confirm dialog explaining the Hasten cost");
            Minor("Training page performance improvements");

            // Counter 45.
            Version("Version 2.81", false);
            Major("League: Matching now tries, when possible, to find an opponent with a strength (best line-up) not too far from your own. One result of this is that many matches will be closer than before, where losing 5-0 and then winning 5-0 the next game was not uncommon. While similar strength is the -desired- outcome, the actual outcome depends on several factors.");
            Minor("The promotion score requirement has been lowered from 250 to 200 per season week as reaching this score before season end, with closer matches than before, is probably sufficient to do well in a higher division.");
            Minor("Spotlight: the menu item for the selected view is now green");
            Minor("Added 'Why these requirements?' to the Instant Promotion info box");
            Minor("Improved the display of long names in the Tactics & Find Match line-up view");

            // Counter 46.
            Version("Version 2.79", false);
            Major("Match: Many new match events have been added to the game");
            Major("Spotlight: removed Win% and Conceded. Added Merit Score.");
            Major("Player: Transfer history is now available in the <-> rotation together with club/career stats! History before this change is not available.");
            // Two interpolated pieces with no placeholders and no line break between them. They
            // join into one paragraph, separated only by the trailing space of the first piece.
            Minor($"Player: Average performance is now calculated from the last 50 games, up from 10. " +
                  $"The historic performance popup now displays the last 15 matches, up from 10.");
            Minor("Player: Listing a player for sale on the market now lasts for 48 hours, up from 24.");
            Minor("Match: The match report is now a Tab on the Match page, together with Find Match and Match History");
            Minor("Match: The ticket sales flash-in from v2.76 now also displays neutral stadium ticket sales");
            Minor("Pub: @pub has been added as an alternative to @channel, and @channel will automatically translate to @pub");
            Minor("Pub: removed spectate and result pop-ins for your own matches");
            Minor("Training page: The currently active menu item is now highlighted in green");
            Minor("Training page > Training: UI update");
            Minor("Training page > Hire: The >> button is no longer yellow and clickable when viewing the last matching trainer");
            Minor("Merits: New: Rival and Conqueror");
            Minor("Merits: Division based merit cash reward multipliers increased. D3: 6x -> 7x, D2: 8x -> 10x, and D1: 10x -> 15x");
            Minor("League: Instant Promotion: cash and token reward increases are now 4x, up from 3x");
            Minor("Stats: Added merit score, stadium level and seat level to club stats");
            Minor("Stats: Started tracking and added new league stats to Club: number of times finished a D1 season rank #1, #2, #3 or #4 - #50");
            Minor("Fixed wrong Economy Rating text color for ratings 30 and lower");
            Minor("Added request for updated sponsorship contract data when at the Home page while the contract expires");
            Minor("Tutorial tweaks");

            // Counter 47.
            Version("Version 2.78", false);
            Major("Market has received a new look. Price sorting has been reversed (cheaper players first)");
            Major("Other managers' completed merits can now be viewed! Click a manager name to see their feats");
            Minor("Merit Score has been added to the Merits page and to the manager info popup");
            Minor("Tournament: D3 and D4 teams are now seeded together (was: D1-D3, D4-D6, D7+D8). Takes effect next tournament.");
            Minor("Each wage raise is now a 2.5% performance increase for a 10% wage increase. Any raises made before this change can be reset at no cost");
            Minor($"Wage raises now last a minimum of 30 league matches and can then be reset at no cost");
            Minor("Added some polish to the historic match performance view added in v2.76");
            Minor("Added historic match performance to Roster: skills view");
            Minor("Home: Added a link to the game on Google Play");
            Minor("Halved the token costs of changing stadium name, pub name and manager name");
            Minor("Fixed an issue causing some merit based club stats to always display the value 0");
            Minor("Max ticket price increased to absurd amounts; can anyone ever afford them!?");
            Minor("Unbelievably skilled trainers have just completed the Sidelines Trainer Academy with top merits and are ready to get hired!");
            Minor("UI tweaks");

            // Counter 48.
            Version("Version 2.76", false);
            Major("Player match performance is now tracked over time and added to the Player info popup");
            Minor("Player match performance is now rated on a scale from 1 (terrible) to 10 (outstanding), changed from 1 to 9");
            Minor("Match: the division position change animation moved from Home to post-match and displayed while match report is being prepared");
            Minor("Match: added ticket sales info flash-in to the attendance text in home league matches");
            Minor("Match report: fixed player match time wrong by 1 minute when substituting");
            Minor("Instant Promotion now also updates 'highest division reached', used as requirement by some merits");

            Version("Version 2.72", false);
            Major("The new Match Report page can now also show reports from friendlies and tournament matches");
            Minor("Addressed a freeze issue related to the new Match Report page");

            // Counter 50.
            Version("Version 2.71", false);
            Major("The post-match performance and skill-up summary (now 'Match Report') has received a new look. Individual player match performance is now reported on a scale from 1 to 10.");
            Major("It's now possible to view the match report of previous league matches on the Match History page");
            Minor("Match rules can now be toggled on or off with the pause icon");
            Minor("Pub: *words starting with * will appear in bold");
            Minor("Pub: #words starting with # will appear in dark green");
            Minor("Pub: Chat entries now also display the division of the poster");
            Minor("Pub: Chat entries and the member list now also display the team's league position if it's in the top 50");
            Minor("Pub: In the info box displayed when clicking a manager's name, a link to insert that manager's name in the chat textbox has been added");
            Minor("Home: The pub widget is bit more compact");
            Minor("Improved the look of skills view:all on tablets / big screens");
            Minor("Instant Promotion now requires 'Club has promoted every season' to reduce the incentive to lose on purpose to avoid regular promotion the seasons IP is out of reach. Any history of non-promotion before this change is disregarded.");

            // Counter 51.
            Version("Version 2.70", false);
            Minor("Max ticket price increased to 4000");
            Minor("Added member count to Pub 'Members' menu item");
            Minor("Instant Promotion now requires an Economy Rating of 100, up from 75");
            Minor("Attempted to make it more clear that player Rating does not directly affect match performance :)");

            Version("Version 2.69", false);
            Minor("New merit series: Economist");
            Minor("Refined economy rating");
            Minor("When viewing a player on the market, a short swipe left or right displays the next player");

            Version("Version 2.68", false);
            Minor("A club economy rating has been added to the Club Office.");
            Minor($"Instant Promotion now requires an economy rating of at least 100");
            Minor("Raise: wage increase per 1% performance reduced from 8% to 5%");
            Minor("UI/GFX update for the initial team selection process for new managers");

            // Counter 54.
            Version("Version 2.67", false);
            Major("Roster: added 'Skills view'");
            Minor("When viewing a player on your team, a short swipe left or right displays the next player");
            Minor("Pub: Tweaked match pop-in appearance");
            Minor("The merits page has received a facelift. Progress bars can be clicked to view exact progress.");

            // Counter 55.
            Version("Version 2.66", false);
            Major("Goals ahead/behind match rules now also support [amount or more] goals");
            Minor("Created match rules can now be ordered");
            Minor("Pub: Added division to manager info popups");
            Minor("Pub: Instant Promotions are now announced");
            Minor("Pub: The 'link player in pub' function now always asks for confirmation, and includes a teleporter back to the Pub");
            Minor("Pub: @ now also supports using just the first word of a manager's name when there is only one match.");
            Minor("New merit: We Are Legion VI");
            Minor("Players with 99 or 100 Vitality will get the full Spa effect (in practice increasing Vitality to up to 102, though still displayed as 100 in the app)");
            Minor("Scouting: Youth player interest now scales with (among other things) your top 16 line-up, up from top 15.");
            Minor("Market search results can now be sorted, and the last used sorting is remembered");
            Minor("Season time left, promotion and relegation info has been re-added to the league table of other divisions than your own");
            Minor("The decimal tweaks added to 2.64 now work with different (regional) decimal separators");
            Minor("A mysterious merit has been added");

            // Counter 56.
            Version("Version 2.64", false);
            Major("Pub and pub widget now support @ManagerName: Hi, and @channel Hi everyone");
            Major("Merits: The cash rewards of repeatable merits and those part of a series of at least 5 merits are now increased by division, from 2x in D7 and up to 10x in D1");
            Major("New merit: Manager Rank: Diamond");
            Major("New merit: All-Crazy");
            Minor("The accountant will sometimes have a voucher for 3 days of Sidelines Premium");
            Minor("Skill trainers have improved their knowledge, and the best ones can now teach skills up to 5000");
            Minor("Tournament page: fixture team names can now be clicked");
            Minor("Tournament widget: the result of the final is now hidden until 'Reveal result' or 'Watch the final' is clicked");
            Minor("Tournament: neutral stadium ticket prices now scale with the two managers' recommended ticket prices");
            Minor("The Discord link in 'The Pub' is now clickable");
            // The Environment.NewLine between the two interpolated pieces puts the second sentence
            // on its own line within the same minor note.
            Minor($"Secondary role skill-ups during matches now also scale with player Talent." + Environment.NewLine + 
                  $"The average match time in a role required to go from 25% to 100% is roughly the same for players of average talent, halved for maximum talent and tripled for minimum talent.");
            Minor("Improved parsing of decimal prices with k/m/b (like 2.85b) input as text in the app");
            Minor("Single digit amounts in millions or billions now display up to 2 decimals (1.3m, 2.85b - but 2m instead of 2.00m)");
            Minor("Tweaked main menu animation, and disabled it on lower-end devices");
            Minor("Improved the changelog/what's new page loading speed, and its link @ Home is harder to accidentally double click");
            // The escaped quotes become literal quote marks in the label.
            Minor("Most amounts originating from the game server now also support the \"b\" notion (2.85b instead of 2850m)");

            // Counter 57.
            Version("Version 2.62", false);
            Major("New feature: Instant Promotion");
            Major("New merit: Time is of the essence");
            Minor("Playstyle effect slightly adjusted");
            Minor("The amount of penalties and corners have been reduced by about 15%");
            Minor("Home shows timers quicker and the main menu has received a small animation");
            Minor("Removed 'hide pub widget' until Tutorial: Pubs is completed");
            Minor("Max ticket price raised to 2 000");
            Minor("More streamlined tutorial");

            Version("Version 2.61", false);
            Minor("New premium feature: Auto-accept & deliver completed sponsor challenges");
            Minor("New option: hide the recent transfers widget");
            Minor("New option: hide the pub widget (for solo players)");
            Minor("New option: confirm start training (pre-training info box)");
            Minor("Market: The vitality filter now remembers its previous value");
            Minor("UI tweaks");

            // Counter 59.
            Version("Version 2.60", false);
            Major("4 new match rules: formation change in minute, formation change when ahead or behind by [amount] goals, and formation change when draw");
            Minor("Formation change during match: each formation used has a chance to add progress to a 'Strategist' merit. Chance scales with time spent in that formation. Max 1 'Strategist' merit can gain progress per match.");
            Minor("Formation change during match: may result in players performing in more than 1 role. The chance of a secondary role skill-up now scales with the time played in that particular role. Max 1 skill-up per player.");
            Minor("Match view: fixed scorer names not being clickable");
            Minor("Match view: injured players can now be clicked");
            Minor("Match view: fixed injuries not showing up in compact scorer/injury list");
            Minor("Match view: show minute scored instead of 'x1' in compact scorer/injury list");
            Minor("Tactics page: captain, penalty taker and corner taker selectors now show and order players by shirt number instead of by name");
            Minor("Market: adjusted max price slider values produced above 80%");
            Minor("Market: now automatically performs a search when opened.");
            Minor("UI tweaks");

            // Counter 60.
            Version("Version 2.59", false);
            Major("New match rule: playstyle change when ahead");
            Major("New match rule: playstyle change when behind");
            Major("New match rule: playstyle change when draw");
            Minor("Tournament: 1st and 2nd cash prizes increased 5x");
            Minor("Players can now be bought & sold for more than 2.1 billion");
            Minor("Player energy use is now more precisely connected to what they do on the field");
            Minor("Goalkeepers now benefit more from a strong defense (pressuring opponent attackers)");
            Minor("Skill: Playmaker - effect of reducing dribbling is now doubled for defenders");
            Minor("The amount of Playmaker skill new (youth) defenders start with reduced by ~25%");
            Minor("Match: A team's scorer list is now more compact at 4+ goals to help avoid pushing live stats off screen");
            Minor("Match rules 'sub when ahead/behind' are now checked periodically during matches when the optional Minute criteria is used");
            Minor("Removed relegation and promotion score labels from D1 league table (probably familiar by then :)");
            Minor("When a new app version is opened for the first time, display a tip to see what's new on this page");
            Minor("D2 promotion score requirement is now 400 (making it 200 per week like the divisions below)");
            Minor("Attendance loss caused by not using your best players now happens more gradually (thanks, Alex R!)");
            Minor("Graphics and UI adjustments");

            Version("Version 2.58", false);
            Major("New match rule: Substitute when draw");
            Major("New match rule: Playstyle change in [Minute]");
            Minor("The Roster page is now smoother when reassigning shirts");
            Minor("Simplified Vitality info");

            Version("Version 2.57", false);
            Minor("Cash offers now contain more cash");
            Minor("Existing match rules can now be edited");
            Minor("Match rules can now be configured during match (changes take effect next match)");
            Minor("Match rules 'Substitute when ahead/behind' now support an optional 'Minute' parameter");

            Version("Version 2.56", false);
            Major("New match rule: Substitute when behind by [amount] goals");
            Minor("Roster no longer scrolls to the top after assigning a shirt");
            Minor("Vitality now drains in a less sporadic manner. (Thanks, Sam!)");
            Minor("The first sponsorship deal is now more of a quick cash deal (thanks, Kestrel!)");
            Minor("Match live stats: Shots deflected to corner by a GK now counts as a shot on target (thanks, Robin!)");
            Minor("Fixed: the chance of missing a shot, penalty or header decreased to near 0 too quickly with increasing player skill");

            Version("Version 2.55", false);
            Major("New match rule: Substitute when ahead by [amount] goals");
            Minor("Fixed several bugs related to match rule: substitute in minute");

            // Counter 65.
            Version("Version 2.54", false);
            Major("Added match rules system. Tactics page updated.");
            Major("Added the first match rule: Substitute in minute. More rules should soon follow.");
            Minor("Match: added a new visual for substitutes");
            Minor("Got too generous with wage raises? They can now be reverted.");
            Minor("Roster and match summary now display the number of games a player is injured, e.g. 'i3' in the case of a 3 match injury.");
            Minor("Added minimum Vitality recommendation to the 'Sell player' popup.");
            Minor("Added reduced (80-89%) and significantly reduced (79% and lower) line-up average energy notifications to the Find Match page to promote the importance of player energy. Not displayed to managers top 20 in their division.");
            Minor("Several match related mechanisms now use the exact played time for each player (was: played part of or whole match).");
            Minor("Started tracking amount of goals conceded and added it to Club stats. Will start at 0 for all clubs.");
            Minor("Training camp & spa summary can now be skipped.");
            Minor("Scouting: Youth players with a rating above 2500 have become significantly more rare.");
            Minor("Match wages: Subbed-in players now take full wage instead of half (to not make subbing in players using match rules to save cash mandatory).");
            Minor("Match wages: Reserves and bench warmers now take 25% wages when your club plays a match, up from 20%.");
            Minor("Converted most android native confirmation dialogs to themed popups.");
            // Describes the split that Version and Minor carry out. The number of versions shown
            // in full is whatever numFullVersions the caller passes, so it is 4 only when 4 is
            // passed.
            Minor("This page now displays all change notes for the last 4 versions, and only major change notes from older versions.");

            // Counter 66.
            Version("Version 2.53", false);
            Minor("Added info on base wage to the wage info box");
            Minor("Club office: added today's goals for and against stats");
            Minor("Made the Recruit a Friend page a bit simpler");
            Minor("Upgrading the stadium past level 3 now requires a match played to prevent running out of cash before the tutorial has progressed further");
            Minor("Made it easier to find affordable assistants for new managers");
            Minor("Removed scouting mission instructions for the first mission to make scouting less overwhelming for new managers");
            Minor("Addressed a scenario where a new manager who reserved the max amount of wages would not afford the first scouting mission afterwards");
            Minor("Fixed club stats UI too tight for teams with 0 matches played");
            Minor("Fixed 'NaN' values in the club stats UI for teams with 0 matches played");
            Minor("Fixed 'Merits !' looking clickable before it actually was (early tutorial)");
            Minor("Merits: the 'Claim all rewards' button is now hidden when Premium is unavailable (less than 20 matches played)");
            Minor("Tutorial: added more info on where to find the Wage Budget as it might be hidden below 'stadium upgraded' messages");
            Minor("Tutorial: added more help setting up the initial line-up, as well as a visual separator between assigned and unassigned players");
            Minor("Tutorial: creating a recruit a friend code is now optional");
            Minor("Tutorial: clarified that Match and other menu options enable when progressing the tutorial");
            Minor("Minor UI tweaks");

            Version("Version 2.52", false);
            Minor("Vitality deterioration rate adjusted (examples: 20% less vitality lost at few matches played, no change at 500 matches played, and 20% more lost at 1000 matches played.");
            Minor("Player rating is now updated after changing primary position");

            Version("Version 2.51", false);
            Major("Want to take extra good care of your favorite players? They'll now accept a wage raise!");
            Minor("Added a list of claimed merits to the 'Claim all pending merit rewards' button");
            Minor("Benched players were complaining about not affording proper food on 10% wages. After tough negotiations, the new wage for reserves is 25% of a full match wage.");
            Minor("Tournament: v2.49's change to match draws no longer affects the endgame");
            Minor("Merit 'Bring it On': Cash reward increased 5x");
            Minor("Merit 'Ultimate Strategist': Cash reward quadrupled and token reward doubled");
            Minor("Merit 'All-star': Cash reward quadrupled");
            Minor("Merits 'Masterful' and 'Triple X': Cash reward doubled");
            Minor("Merit 'Unstoppable': Base cash reward increased (grows exponentially)");

            Version("Version 2.50", false);
            Minor("Sidelines Premium now includes a 'Claim all pending merit rewards' button");
            Minor("Added a pink star reward to the Can't Touch This [1000] merit");
            Minor("Added an option to not announce your own claimed merits to the pub (Options page)");
            Minor("Fans have become slightly more accepting of draws");

            // Counter 70. The missing space before false has no effect; the argument is the same.
            Version("Version 2.49",false);
            Major("Tournament: When possible, D1 + D2 teams will meet each other, D3 + D4 each other, and D7 + D8 each other.");
            Minor("Tournament: Changing division during a tournament will now update tournament team data faster");
            Minor("Match: Added real-time attendant count and kick-off time");
            Minor("Match: Added division and rank info");
            Minor("Pub: Added league match result pop-in");
            Minor("Pub: Announce new managers joining the pub");
            Minor("Pub: New managers will now by default hide merits, transfers and recruiting to make chatting easier.");
            Minor("Wage budget: Fixed budget > 2.1 billion displaying as a negative number");
            Minor("Wage budget: Added a bit more information on how the wage budget works");
            Minor("Scout: All mastered roles are now displayed in the mission report");

            Version("Version 2.48", false);
            Minor("Strategist merits changed to award 50 tokens upon reaching the first milestone");
            Minor("Minor tweaks");

            // Counter 72.
            Version("Version 2.47",false);
            Major("New merits: Strategist and Ultimate Strategist");
            Minor("Scouting: 'Work harder' now disables when double find chance reaches 100% (thx, Pip!)");
            Minor("Scouts have just learned that a small share of youth players are actually proficient in multiple roles!");
            Minor("Pub members' match info pop-ins (spectate box) count no longer limited to 3, and the newest is added on top to always be visible");
            Minor("Player bribing has been removed. Existing bribes will run their course.");
            Minor("Server hotfix 07 March: Changing manager or team name during a tournament will now update tournament team data faster");
            Minor("Server hotfix 07 March: Tournament matches played on neutral ground: attendance increased by 40% and ticket price increased by 300%");
            Minor("Server hotfix 06 March: Players will now worry about wages when their club has less than 10 * highest 11 wages (was 10 * all wages), and match income isn't covering wages.");

            Version("Version 2.46",false);
            Major("Scouting missions now offer customization, and a chance of finding 2 players!");
            Minor("It's now possible to view other open pubs while currently in a pub");
            Minor("The main menu will now display unclaimed merits");
            Minor("Newly created private pubs are now announced in 'The Pub'");
            Minor("Tournament matches now draw more people. Check the updated ticket pricing tips on the Stadium page for more info!");
            Minor("Added a confirmation box to book camp & spa. Confirmation can be disabled at the Options page.");

            Version("Version 2.45",false);
            Minor("Added Tactics FAQ to Squad > Tactics");
            Minor("The latest pub chat loads faster on app start");
            Minor("Improved camp & spa summary build time");

            Version("Version 2.44",false);
            Major("To help make bigger teams more economically feasible, players not participating in a match now only take 25% of their regular wage.");
            Major("The first 3 sponsorship contracts now last 7 days instead of 14");
            Minor("Bugfix: Joining tournaments will now correctly increase the club stat 'Tournaments joined'");
            Minor("Merit list: added on click explanation of the repeat/refresh icon");

            Version("Version 2.43",false);
            Major("Divisions 9 and 10 have been removed.");
            Major("New merit: Unicorn Team");
            Major("New merit: We Are Legion");
            Minor("The Pub will no longer display merits (got spammy)");
            Minor($"Max ticket price increased to 1500, but the stadium quality ticket demand scaling factor will be reduced gradually (over 90 days), from 1.033 to 1.030.");
            Minor("Added current win streak and no-loss streak to club stats");

            Version("Version 2.41",false);
            Minor("Tweaks: faster camp & spa skip button, fixed delete message not always removing the message from UI, added a spinner to 'deliver challenge', improved scouting mission status update speed, improved new message info responsiveness (! Club), remade the push event code system (player sold, tournament match starting +++), added automatized pub cleaning tools, moved several things from server to app for instant loading, better info on tournament match walkover, faster pub member list loading, and a few other tweaks.");

            // Counter 78.
            Version("Version 2.40",false);
            Major("New merits: Triple X and All-Star");
            Minor($"Free tokens may now be claimed every 20 hours instead of refilling 'the next morning'");
            Minor("Increased max Pub history size when hiding merits");
            Minor("Added more stats to the Club page");
            // A Major call placed after Minor calls in the same group. Entries render in call
            // order, so this major note follows the minor ones in 2.40 rather than leading the
            // group.
            Major("Added Sidelines Premium. To be expanded.");

            // Counts as one more version, the last one, at counter 79. With numFullVersions of 79
            // or more it gets a header and its minor notes are kept. At exactly 78 it becomes the
            // marker. Below that it returns early like every other version past the marker.
            Version("Older changes",false); // marks the beginning of old change notes

            // Minor notes in this last group survive only if numFullVersions reaches 79, the
            // counter value of this group.
            Minor("The tutorial now has a progress bar");
            Minor("Reduced initial size of Spotlight and League. This can be disabled on the Options page.");
            // Major and minor notes are interleaved here. The rendered order follows the calls,
            // with major notes in cream and minor notes in white.
            Major("Tournament page: made it possible to view any group or playoff branch");
            Major("Pub: added display options like hiding merits or player transfers");
            Minor("Health Club upgrade costs reduced by 35%, and upgrading now also affects the remaining restitution period");
            Minor("Pub chat entries by ex-members are no longer hidden, to reduce confusion");
            Minor("Skill trainers have improved their knowledge, and the best ones can now teach skills up to 4000");
            Minor("Improved league information including score, promotion and relegation");
            Major("Players who have mastered multiple roles can now change their primary role");
            Major("Players may now learn additional roles (gk/def/mid/att)");
            Major("New managers can now select their initial players");
            Major("New managers will now purchase their first stadium");
            Major("New managers will now find a Tutorial at the home screen");
            Major("New feature: Gain up to 10 000 tokens by having your friends join in on the fun!");
            Major("Added player - club loyalty system");
            Major("New feature: Health Club");
            Major("Pub members' matches can now be spectated!");
            Major("The tournament final can now be spectated!");
            Major("Features unlocked by a merit now link to that merit");
            Major("Joining tournaments now requires an invite, granted by completing the 'Bring It On' merit");
            Major("When a tournament match starts, you'll now automatically enter it if online");
            Major("When a tournament match was played while you were offline, you'll be invited to watch the replay upon logging in");
            Major("Other managers' recent matches and top merits can now be viewed.");
            Major("Players on the market can now be compared to your own players.");
            Major("Divisions and seasons have arrived! Compete with the other managers in your division to secure promotion!");
            Major("Match: the ball holder's position and actions on the field are now displayed");
            Major("Stadium upgrade experts can now be employed to improve upgrade speed");
            Major("Squad training is finally in - hire a trainer and shape your players' skill development!");
            Major("Added the ability to reserve cash for player wages (at the club office)");
            Major("Market: added support for filtering by individual skills");
            Major("Added live match stats such as number of corners and shots on target");
            Major("Complete daily sponsor challenges to increase the rewards of your next sponsorship deal!");
            Major("Player skill-ups are now directly driven by their actions, and are displayed real-time during matches");
            Major("Replays! Visit the match history page to view replays of your recent matches");
            Major("Stadium seat comfort can now be upgraded to increase ticket demand");
            Major("Match history now includes friendlies, tournament matches and match finance data");
            Major("Sponsorship deals! Have a talk with your assistant to secure one.");
            Major("Pubs can now facilitate friendly matches!");
            Major("Added match history screen");
            Major("Added post-match skill-up summary and player evaluation");
            Major("Market added! Buy and sell players to improve your squad");
            Major("Assistant can now run scouting missions");
            // Last note added. Under any threshold below 79 it can appear only as part of the
            // older notable changes shown when showOldUpdates is true.
            Major("Added changelog and easy update mechanism");

            // Marks the first entry with a Version string as latest. That is the 3.48 header when
            // numFullVersions is 1 or more, and the marker when it is 0. Enumerable.First throws
            // InvalidOperationException when no entry matches, which happens for a negative
            // numFullVersions: every Version call then returns early and only major notes remain.
            // numFullVersions must therefore be 0 or more.
            _changeEntries.First(x => x.Version.IsNotEmpty()).IsLatestVersion = true;
        }

        /// <summary>
        /// Public entry point. showOldUpdates decides whether rendering continues past the marker.
        /// useBoxHeaders picks the header style. numFullVersions is how many newest versions keep
        /// their header and minor notes. includeVersionNumber false drops every header. majorOnly
        /// hides minor notes even in fully kept versions. Example: (false, true, 1) yields the 3.48
        /// box header with all of its notes and stops at the marker.
        /// </summary>
        public StackLayout CreateStackWithRecentChanges(bool showOldUpdates, bool useBoxHeaders, int numFullVersions, bool includeVersionNumber = true, bool majorOnly = false)
        {
            // The counter must start at 0 on every call. Otherwise a second call would continue
            // numbering from the previous pass and treat even the newest version as old.
            _numVersionsAddedNotesFor = 0;
            // Stored in a field because BuildStackOfChanges reads it instead of taking it as a
            // parameter.
            _showOldUpdates = showOldUpdates;
            // Set before AddChanges runs, because Version and Minor compare against it while the
            // list fills.
            _numVersionsToShowEverythingFrom = numFullVersions;
            // A new list per call keeps entries from earlier calls, possibly built with another
            // threshold, out of this result.
            _changeEntries = new List<ChangeLogEntry>();
            // Fills _changeEntries in script order and flags its first header as latest.
            AddChanges();
            // The three flags passed here affect only rendering, not which entries exist in the
            // list.
            return BuildStackOfChanges(useBoxHeaders, includeVersionNumber, majorOnly);
        }

        /// <summary>
        /// Adds a non-minor note with no Version, so BuildStackOfChanges treats it as body text.
        /// There is no threshold check: every major note is stored, and older ones are hidden only
        /// by the marker break at render time.
        /// </summary>
        private void Major(string text)
        {
            _changeEntries.Add(new ChangeLogEntry
            {
                Text = text
            });
        }

        /// <summary>
        /// Adds a note flagged IsMinor, but only while the counter from the latest Version call is
        /// within numFullVersions. Example with numFullVersions 4: notes after the 4th Version call
        /// are kept (4 &lt;= 4), while notes after the 5th are dropped (5 &gt; 4), even though that
        /// 5th call put the marker into the list.
        /// </summary>
        private void Minor(string text)
        {
            // Uses <=, so the group at counter exactly numFullVersions keeps its minor notes. The
            // group that received the marker, at numFullVersions + 1, does not.
            if (_numVersionsAddedNotesFor <= _numVersionsToShowEverythingFrom)
            {
                _changeEntries.Add(new ChangeLogEntry
                {
                    Text = text,
                    IsMinor = true
                });
            }
        }

        /// <summary>
        /// Advances the counter on every call, then does one of three things. A counter up to
        /// numFullVersions adds a header. A counter of exactly numFullVersions + 1 adds the single
        /// marker instead of this version's header. A higher counter adds nothing. Example with 4:
        /// calls 1 to 4 add headers, call 5 adds the marker, and calls 6 onward return early. The
        /// version text passed to call 5 is discarded.
        /// </summary>
        private void Version(string version, bool isLatestVersion = false)
        {
            // Incremented before the checks, so the first call compares as 1, not 0.
            _numVersionsAddedNotesFor++;

            // Equality makes the marker appear at most once per pass, because the counter only
            // grows.
            if (_numVersionsAddedNotesFor == _numVersionsToShowEverythingFrom + 1)
            {
                // The marker carries a Version text so the renderer treats it as a header.
                // IsOlderChangesVersion lets BuildStackOfChanges recognise it as the cut-off.
                _changeEntries.Add(new ChangeLogEntry
                {
                    Version = "Older notable changes",
                    IsOlderChangesVersion = true
                });
                // Returns so the current version's own header is not added after the marker. Its
                // major notes still follow and display under the marker.
                return;
            }
            else if (_numVersionsAddedNotesFor > _numVersionsToShowEverythingFrom + 1)
            {
                // Past the marker, versions add no entry at all. This keeps the older major notes
                // as one continuous run under the single marker header.
                return;
            }
            
            // Normal header for a kept version. Every call in AddChanges passes isLatestVersion as
            // false; the flag for the newest header is set at the end of AddChanges.
            _changeEntries.Add(new ChangeLogEntry
            {
                Version = version,
                IsLatestVersion = isLatestVersion
            });
        }

        /// <summary>
        /// Walks _changeEntries in order and appends one view per kept entry: a header view for
        /// entries whose Version is set, and a label for notes. The walk stops at the marker unless
        /// _showOldUpdates is true. It must run after AddChanges in the same pass, since it reads
        /// the list and the field that CreateStackWithRecentChanges set.
        /// </summary>
        private StackLayout BuildStackOfChanges(bool useBoxHeaders, bool includeVersionNumber, bool majorOnly)
        {
            // StackVertical is a base member. Views are added to it in list order, so the newest
            // version ends up at the top.
            var stack = StackVertical;

            foreach (var item in _changeEntries)
            {
                // Checked before the header test, so the marker stops the loop even when
                // includeVersionNumber is false. It is break, not continue, because every entry
                // after the marker belongs to an older version.
                if (item.IsOlderChangesVersion && !_showOldUpdates) break;

                // Headers and the marker are the entries with a Version string. Notes leave
                // Version unset and fall to the else branch.
                if (item.Version.IsNotEmpty())
                {
                    // When this is false, headers are skipped but their notes still render, so
                    // notes from several versions run together with no separator.
                    if (includeVersionNumber)
                    {
                        // Box headers get a top margin of 0 when flagged latest and 30 otherwise.
                        // Orange labels get 5 when latest and 30 otherwise, so the first header
                        // sits near the top and later groups are spaced apart. Only the first
                        // header carries the flag. When that header is the marker (numFullVersions
                        // 0), the marker gets the smaller margin.
                        stack.Add(useBoxHeaders
                            ? BoxHeader(item.Version).MarginTop(item.IsLatestVersion ? 0 : 30)
                            : OrangeHeaderLabel(item.Version).UpperSmall().AirLeftSmall().AirBelowSmall().MarginTop(item.IsLatestVersion ? 5 : 30));
                    }
                }
                else
                {
                    // Render-time filter, separate from the one in Minor. Minor drops the minor
                    // notes of old versions while the list fills, whereas majorOnly drops the
                    // minor notes of every version, including the newest.
                    if (majorOnly && item.IsMinor)
                    {
                        // Uses continue rather than break, because later major notes in the same
                        // or following groups must still render.
                        continue;
                    }
                    
                    // Minor notes are white and major notes cream, so the two kinds stay
                    // distinguishable when both are shown.
                    var textColor = item.IsMinor ? Styling.ColorWhite : Styling.ColorCream;

                    // Each note becomes its own framed label with small left and bottom spacing.
                    // Multi-line texts keep their Environment.NewLine breaks within that one
                    // label.
                    stack.Add(Label(item.Text).AirLeftTiny().Color(textColor).ToSmoothFrame().AirBelowSmall());
                }
            }

            // With showOldUpdates false and numFullVersions 0, the marker is the first entry, so
            // the loop breaks at once and no view is added. A negative numFullVersions never
            // reaches here, because AddChanges throws at First.
            return stack;
        }
    }
}
