/*
 * Holds the fixed English strings the game shows to players, grouped into nested static classes by
 * area: pub info, daily sponsor challenges, training reports and match commentary. Every value is
 * set once when its nested class is first initialized, and nothing here is changed afterwards. The
 * training and daily-challenge texts sit in integer-keyed dictionaries, so callers look an entry
 * up by number. Match commentary is a set of TextCollection fields, each built from an integer and
 * an array of alternative lines. Match.All gathers those fields by reflection, so a new public
 * static TextCollection field declared in Match is picked up without registering it anywhere.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sidelines.Shared
{
    /// <summary>
    /// Only a container: it holds no state and no methods of its own, and each nested class gets
    /// its own static initialization. Touching Texts.Pub therefore does not build the large Match
    /// collections.
    /// </summary>
    public static class Texts
    {
        // Pubs
        public static class Pub
        {
            /// <summary>
            /// Two Environment.NewLine values in a row leave one blank line between the two
            /// paragraphs. NewLine depends on the platform ("\r\n" on Windows, "\n" elsewhere), so
            /// the stored string differs between hosts. The value is built once, when Pub is first
            /// used.
            /// </summary>
            public static readonly string Info = "Join a pub to talk soccer with other managers, get help with the game or just hang out!" +
                System.Environment.NewLine +
                System.Environment.NewLine +
                "Being part of a pub grants additional home game income, increasing with pub size.";
        }

        /// <summary>
        /// The sponsor challenge for each day of the week, looked up by a day number.
        /// </summary>
        public static class DailyChallenge
        {
            /// <summary>
            /// Keys run 1 to 7, with 1 as Monday and 7 as Sunday in the titles. System.DayOfWeek
            /// numbers Sunday as 0 and Saturday as 6, so a DayOfWeek value can't be used as a key
            /// unchanged. For example, (int)DayOfWeek.Sunday is 0, which the indexer rejects with
            /// KeyNotFoundException, and Monday's 1 happens to match only by chance. The tuple
            /// elements have no names, so Item1 is the title and Item2 the task text.
            /// </summary>
            public static readonly Dictionary<int, (string, string)> ChallengeTexts = new Dictionary<int, (string, string)>()
            {
                { 1, ("Sponsor Challenge - Monday", "Play a friendly match") },
                { 2, ("Sponsor Challenge - Tuesday", "Win a league match by 3 goals or more") },
                { 3, ("Sponsor Challenge - Wednesday", "Win 5 league matches") },
                { 4, ("Sponsor Challenge - Thursday", "Score 4 goals or a hat-trick in the league") },
                { 5, ("Sponsor Challenge - Friday", "Finish a stadium capacity or quality upgrade") },
                { 6, ("Sponsor Challenge - Saturday", "Win 3 league matches without conceding") },
                { 7, ("Sponsor Challenge - Sunday", "Treat your players to a camp & spa visit") },
            };
        }
        /// <summary>
        /// Holds the pieces of a trainer's report. The report is written with $-prefixed tokens
        /// that must be filled in before it is shown.
        /// </summary>
        public static class TrainingResult
        {
            /// <summary>
            /// Leads every report and uses the tokens $p, $s and $n. It ends with $n$n, so the
            /// result text that follows is set apart from this opening sentence.
            /// </summary>
            public static string Intro = "I worked with $p to try and improve his $s skill.$n$n";
            /// <summary>
            /// Keys 1 to 5 report a rise in a skill from one level to another and are the only
            /// entries that use $vn and $vo. Key 6 reports no gain, and key 7 reports a limit the
            /// trainer can't lift. Keys 8 to 10 cover days with no training: no trainer, no skill
            /// chosen, or an injury. These three use $p and do not rely on the Intro's $p. Whoever
            /// fills $vn and $vo must supply both values for keys 1 to 5. For keys 6 to 10, those
            /// tokens simply go unused.
            /// </summary>
            public static readonly Dictionary<int, string> TrainingResultTexts = new Dictionary<int, string>
            {
                { 1, "He displayed unbelievable progress!$nI now place him at $vn, up from $vo." },
                { 2, "He displayed remarkable progress!$nI now place him at $vn, up from $vo." },
                { 3, "He displayed very good progress!$nI now place him at $vn, up from $vo." },
                { 4, "He performed well!$nI now place him at $vn, up from $vo." },
                { 5, "He did fine.$nI now place him at $vn, up from $vo." },
                { 6, "He couldn't get it quite right today." },
                { 7, "It's apparent he has mastered most of what I can teach him.$n$nA better trainer might help him improve further."},
                { 8, "* No trainer was assigned to $p, so he took the day off." },
                { 9, "I didn't know what skill to work on with $p, so I gave him the day off." },
                { 10, "$p couldn't participate due to his injury." }
            };
        }

        /// <summary>
        /// Commentary lines for match events. Each public static field is one TextCollection: an
        /// integer, then an array of alternative lines that can be shown for that event. Lines use
        /// the tokens XX and YY, and which player each token names depends on the event. Some lines
        /// hold only one of the tokens, and some hold neither. Whoever fills them in must therefore
        /// cope with a token that is absent.
        /// </summary>
        public static class Match
        {
            /// <summary>
            /// Reflection returns the public fields of Match, reads each with GetValue(null), and
            /// keeps only the TextCollection values. GetValue(null) works here because a static
            /// class can only have static fields. Each read builds a new list, so callers that need
            /// it often should keep their own copy. GetFields does not promise any order, so code
            /// must not depend on the list's positions. It should match entries by their integers
            /// instead. Adding a public static TextCollection field here adds it to All
            /// automatically. The integers used in this class run from 1 to 54, skipping 6, and
            /// each one appears once.
            /// </summary>
            public static List<TextCollection> All => typeof(Texts.Match).GetFields().ToList().Select(f => f.GetValue(null)).OfType<TextCollection>().ToList();

            /// <summary>
            /// A single-element collection whose one line is several paragraphs joined by pairs of
            /// Environment.NewLine. It is concatenated once at type initialization. The ~0.5%
            /// figure and the rule of the last 10 matches exist only in the text. Nothing in this
            /// class enforces them, so changing the game rule means editing this wording by hand.
            /// </summary>
            public static readonly TextCollection WarnSkillsCanDecreaseDueToBadEconomy = new TextCollection(1, new[]
            {
                "Your players are concerned about getting their wages given the club's economy and recent cash flow." +
                System.Environment.NewLine +
                System.Environment.NewLine +
                "Experiment with stadium quality, ticket prices and sponsorship deals to maximize your income." +
                System.Environment.NewLine +
                System.Environment.NewLine +
                "Having a well-upgraded stadium allows you to earn more from ticket sales, to counter increasing wages." +
                System.Environment.NewLine +
                System.Environment.NewLine +
                "As a last resort, selling a high-wage player can significantly improve your club's economy." +
                System.Environment.NewLine +
                System.Environment.NewLine +
                "Player skills will decrease by ~0.5% for each match you play while club balance and cash flow (sum profit last 10 matches) are both negative.",
            });

            /// <summary>
            /// Fourteen lines, and every one names the injured player with XX and uses no YY. A
            /// caller that supplies only one name is covered for all of them.
            /// </summary>
            public static readonly TextCollection XXGotInjured = new TextCollection(2, new[]
            {
                "Oh no, XX has been injured!",
                "XX has picked up an injury - hamstring by the looks of it",
                "The ref pauses the game - XX is lying on the field and his face does in fact not look good...",
                "Ouch. That must've hurt for XX, taking that knee straight to the face. His teammates are calling for a gurney!",
                "XX is injured as has to go off...",
                "It looks like XX is having to go off injured!",
                "That's the end of the game for XX - he has to go off injured!",
                "XX's involvement in the match is over - he has picked up an injury!",
                "XX has picked up a knock! He'll have to go off...",
                "XX is hurt! He's coming off injured...",
                "XX pushed himself too hard and has to go off injured",
                "XX has picked up an injury that he cannot run off. He will have to be subbed.",
                "XX has broken a nail! He'll need a stretcher to take him off!",
                "XX looks to be carrying an injury... That's the end of the game for him!",
            });
            /// <summary>
            /// Seven lines. Here XX is the substitute coming on, not the injured player, and every
            /// line contains XX.
            /// </summary>
            public static readonly TextCollection InjurySubXXOnTheWay = new TextCollection(3, new[]
            {
                "XX enters the field to replace his injured teammate",
                "The manager calls for XX to step in",
                "It seems XX will take his place",
                "XX is seen jumping around on the sideline, getting ready to step in...",
                "XX takes to the field to replace his injured teammate...",
                "XX replaces his injured teammate and looks ready for action!",
                "XX gets a good round of applause from the fans as he enters the field...",
            });
            /// <summary>
            /// A single line, so whichever line is chosen, this exact text is what appears. XX here
            /// names the injured player who stays on.
            /// </summary>
            public static readonly TextCollection NoSubForInjuredXX = new TextCollection(4, new[]
            {
                "Yikes. There isn't a healthy soul on the bench. XX will have to endure the pain!",
            });

            /// <summary>
            /// Of the five lines, the last two contain no XX. If the kick-off player's name is
            /// passed, the text stays valid whether or not it appears in the line picked.
            /// </summary>
            public static readonly TextCollection GameStartedByXX = new TextCollection(5, new[]
            {
                "XX starts the game",
                "The whistle is blown and XX starts the match",
                "The game is now underway, as XX eagerly grabs the ball",
                "And the first half is now underway.",
                "And we're underway as the ref gives the signal!",

            });

            /// <summary>
            /// Integer 7 follows 5 directly in this class. The last of the six lines has no XX, so
            /// the taker's name may not appear in that case.
            /// </summary>
            public static readonly TextCollection FreeKickByXX = new TextCollection(7, new[]
            {
                "XX takes the free kick",
                "XX lines up to take the free kick",
                "The free kick will be taken by XX",
                "XX will take this free kick",
                "Free-kick given. XX will take it.",
                "That'll be a free-kick. What can they make of this opportunity?",
            });

            /// <summary>
            /// XX is the passer and YY the intended receiver. The final two lines, "XX passes it
            /// forward" and "XX plays it forward", leave out YY. "YY gets in position to retrieve
            /// XX's pass" names the receiver first, so callers should not assume XX always comes
            /// first in the line.
            /// </summary>
            public static readonly TextCollection TryPassFromXXToYYNotDefensive = new TextCollection(8, new[]
            {
                "XX with a pass to YY",
                "XX tries a pass to YY",
                "XX looks at YY and puts his foot to the ball",
                "XX sends the ball in the direction of YY",
                "XX sends the ball toward YY",
                "YY gets in position to retrieve XX's pass",
                "Good passing chance for XX there, will it make it to YY?",
                "XX chips the ball towards YY",
                "XX tries to find YY with a chipped pass",
                "XX chips the ball in search for YY",
                "XX lifts the ball forward... YY is looking to pick it up!",
                "XX chips it through to YY",
                "XX flicks the ball to YY",
                "XX is looking to ping it to YY",
                "XX with a low pass to YY",
                "With a pass to feet, XX tries to find YY",
                "XX looks for YY...",
                "XX passes it low to YY",
                "XX passes it along the floor, looking for YY...",
                "XX plays it low to YY",
                "XX lofts the ball to YY",
                "XX plays the ball ahead of YY",
                "XX spots an opportunity. He plays the ball to YY",
                "XX plays the ball forward... YY tries to run onto it",
                "XX with an ambitious pass toward YY...",
                "XX passes it forward",
                "XX plays it forward",
            });

            /// <summary>
            /// Every line names only the corner taker, as XX, and none uses YY.
            /// </summary>
            public static readonly TextCollection TryCornerFromXX = new TextCollection(9, new[]
            {
                "XX takes the corner",
                "XX curls the ball toward the box",
                "A high ball coming in toward the box from XX",
                "XX with the corner",
                "XX lifts the corner into the area",
                "XX floats the ball over into the area",
                "XX swings the corner into the box",
                "XX whips in the corner",
                "XX steps up, and drifts the corner in...",
                "XX aims the corner at the far post",
                "XX tries an in-swinging corner",
                "XX looks to send a hanging ball over",
                "XX puts the corner around the penalty area",
                "XX sends the corner to the near post",
                "XX drifts the corner toward the penalty spot",
            });

            /// <summary>
            /// XX here is the player who wins the ball, not the passer. This is the opposite of
            /// XXDribblingInterceptedByYY, where the defender who takes the ball is YY. Every line
            /// uses XX, and none uses YY.
            /// </summary>
            public static readonly TextCollection PassInterceptedByXX = new TextCollection(10, new[]
            {
                "XX saw that play coming and intercepted the pass elegantly",
                "That pass was no match for XX. Easy tackle",
                "Hard work by XX to win the ball there",
                "Great job by XX, stopping that pass nicely",
                "Pass denied by XX",
                "XX read that pass attempt easily",
                "Not good enough - XX intercepts!",
                "A strong tackle there by XX, taking control of the ball in the process",
                "Not the precision he was hoping for. The ball is easily picked up by XX",
                "Looks like he asked too much of his teammate there. XX intercepts the pass.",
                "The ball is picked up by XX",
                "XX collects that pass",
                "XX gets a hold of the ball",
                "XX is first to the ball",
                "XX darts onto the loose ball",
                "XX latches onto the ball",
                "XX gets to the ball first",
                "XX is onto the ball in a flash",
                "XX is quickly onto the ball",
                "XX got on the end of the pass",
                "XX intercepts the pass",
                "XX does well to spot and intercept the pass",
                "XX did well to intercept that pass",
                "XX reads the game well and intercepts the pass",
                "XX shows great composure and intercepts the pass!",
                "No problem for XX in intercepting that pass",
                "XX intercepted that marvellously!",
                "XX anticipates the pass and intercepts",
                "XX had to make that interception! Well done!",
                "XX makes it first to the ball and intercepts!",
                "XX reads the game well and cuts out the pass."
            });
            /// <summary>
            /// Lines differ in which names they use. "A successful pass" uses no token. "Not the
            /// best precision...", "The pass cleanly arrives at YY's feet" and "YY breaks free..."
            /// use only YY. Others use only XX, or both. Several lines also appear word for word in
            /// PassByXXToYYSuccessfulDefensive, so a wording change may need making in both places.
            /// </summary>
            public static readonly TextCollection PassByXXToYYSuccessfulOffensive = new TextCollection(11, new[]
            {
                "What a skillfull pass by XX. Delivered right at his teammate's feet",
                "A successful pass",
                "Not the best precision, but YY does get hold of the ball",
                "The pass cleanly arrives at YY's feet",
                "A clever pass by XX there",
                "XX threads a delightful pass right at YY's feet",
                "A fine pass there by XX",
                "XX must've been working on his passes, and it looks like it's paid off!",
                "YY breaks free and receives the ball",
                "Good delivery by XX",
                "XX's clever pass finds YY",
                "YY traps the pass from XX nicely",
                "YY elegantly receives the pass from XX",
                "A crisp pass finds YY!"
            });
            /// <summary>
            /// Shares its first seven lines' wording, give or take a word, with
            /// PassByXXToYYSuccessfulOffensive. The last four lines are the ones specific to
            /// passing backwards, and each of them names both XX and YY.
            /// </summary>
            public static readonly TextCollection PassByXXToYYSuccessfulDefensive = new TextCollection(12, new[]
            {
                "A successful pass",
                "Not the best precision, but YY does get hold of the ball",
                "A clever pass by XX there",
                "The pass cleanly arrives at YY's feet",
                "A fine pass there by XX",
                "XX must've been working on his passes, and it looks like this has paid off",
                "Good delivery by XX",
                "XX takes no risk and passes the ball back to YY",
                "XX saw no other option than passing back to YY",
                "A defensive pass from XX to YY there",
                "XX chooses the defensive option with his pass to YY",
            });
            /// <summary>
            /// Two lines, both naming the goalkeeper as XX and the opposing attacker who receives
            /// the ball as YY.
            /// </summary>
            public static readonly TextCollection GkXXPassToOpponentAttackerYY = new TextCollection(13, new[]
            {
                "XX with a horrible kick, straight to YY!",
                "Oh no! A real blunder by XX, his poor excuse for a pass goes straight to YY!",
            });
            /// <summary>
            /// XX is the dribbler and YY the defender. "XX is eager to show off his dribbling
            /// skills" has no YY. "YY tries to stay on his feet..." puts YY first in the line.
            /// </summary>
            public static readonly TextCollection XXTriesToDribbleYY = new TextCollection(14, new[]
            {
                "XX tries his dribbling skills vs YY!",
                "XX takes on YY with some fancy footwork!",
                "XX is showing off with his dribbling vs YY...",
                "XX tries a surging run, can he get the ball past YY?",
                "XX challenges YY, can he get past?",
                "XX is eager to show off his dribbling skills",
                "YY tries to stay on his feet as XX attempts some fancy dribbling moves...",
                "XX takes on YY...",
                "XX looks to take on YY...",
                "XX needs to get past YY...",
                "XX tries to beat YY...",
                "XX looks to get past YY...",
                "XX tries to get around YY...",
                "XX now has YY in his face...",
            });
            /// <summary>
            /// Many lines name only XX. "It looks like his hours at the training ground have paid
            /// off!" uses neither token, so that outcome can show without any name.
            /// </summary>
            public static readonly TextCollection XXSuccessfullyDribblesYY = new TextCollection(15, new[]
            {
                "We're getting a glimpse of XX's dribbling magic as he outplays YY!",
                "Fantastic display of skill by XX! YY is left behind looking clueless!",
                "A delightful flick there by XX, what will he do now?",
                "YY is being carved apart here - no chance of stopping XX",
                "Great display of vision and skill by XX!",
                "A mix of skill and perseverance takes XX past YY",
                "XX delightfully rolls the ball between YY's legs",
                "Not even his manager can understand how XX pulled off that dribble!",
                "XX's movements are too fast for YY to do anything about!",
                "YY is left unbalanced as XX wiggles left and right trying to get past - what an effort!",
                "It looks like his hours at the training ground have paid off!",
                "XX fakes a pass, then instead uses his speed to get past his opponent!",
                "XX knows his stuff and dribbles YY with ease!",
                "XX's dribbling moves are as slick as the grease in his hair!",
                "XX loses his man and finds himself with some room!",
                "XX shows superb control of the ball!",
                "XX elegantly controls the ball",
                "XX shows some amazing control",
                "XX shows great skill",
                "Excellent control by XX",
                "Superb control by XX!",
                "Great move by XX, he's now past YY!",
                "XX gets away from YY!",
                "XX spins past YY!",
                "XX has left YY in his wake!",
                "That dribble was so good YY could only watch and admire...",
                "XX dribbles past YY!",
                "XX goes past YY!",
                "YY could not stop XX going past him",
                "XX showed YY a clean set of heels",
                "XX evades the tackle!",
                "XX flicks it past YY and beats him for pace!",
                "XX dummies to go right... Then beats YY on the left side!!",
                "XX dummies to go left... Then beats YY on the right side!!",
                "XX muscles past YY!",
                "YY slides in... but XX just sidesteps the challenge",
                "XX beats YY with a nice bit of skill!",
                "XX powers past YY!",
                "YY steps into the tackle, but he can't stop XX going past him!",
                "YY tried to bring down XX, but it didn't work!"
            });
            /// <summary>
            /// XX is the dribbler who loses the ball, and YY the defender who wins it. Lines such
            /// as "XX lost control of the ball" and "Intercepted! XX will..." use only XX.
            /// "Perfectly timed sliding tackle by YY" uses only YY.
            /// </summary>
            public static readonly TextCollection XXDribblingInterceptedByYY = new TextCollection(16, new[]
            {
                "YY is unimpressed by the dribble attempt and easily takes possession of the ball",
                "It looks like XX wasn't able to control his own feet, let alone the ball. Possession lost.",
                "YY stays on his feet and nicks the ball away from XX",
                "XX tried his dribbling skills, but YY knew what was coming",
                "That dribble attempt is no match for YY",
                "Intercepted! XX will have to work on his dribbling skills!",
                "XX lost control of the ball",
                "XX gave the ball away to YY",
                "XX lost concentration and lost the ball to YY",
                "XX could not hold onto the ball",
                "Poor control by XX as he lost the ball",
                "YY makes a slide tackle on XX",
                "That's a superb sliding tackle from YY to disposess XX!",
                "Excellent sliding tackle from YY, easily disposessing XX!",
                "YY executes a perfect sliding tackle on XX",
                "YY slid in on XX to perform an excellent tackle",
                "Perfectly timed sliding tackle by YY",
                "YY snuffed out the dribble with a perfect tackle!",
                "YY timed his tackle to perfection!",
                "YY went in too hard on XX, but won the ball",
                "YY went in with a hard but fair tackle",
                "YY steps into the tackle... Good hard tackle from YY!",
                "XX is blocked by YY. That was a good clean tackle",
                "Perfectly timed block tackle by YY",
                "YY executes a block tackle on XX",
                "XX is robbed by YY... A perfect block tackle!",
                "XX cannot find a way past YY!",
                "YY blocks XX... But the referee waves play on",
                "YY muscles XX off the ball... Play on, says the ref!",
                "YY shoves XX off the ball! Fair shoulder charge, says ref",
                "YY pushes XX off the ball! No foul says the ref!"
            });
            /// <summary>
            /// XX is the player awarded the penalty, and YY the one who fouled. "Penalty! The ref
            /// couldn't have had a clearer view of it!", "A penalty has been awarded! The ref waves
            /// away the protests!" and "Surely not!? Yes!..." use neither token.
            /// </summary>
            public static readonly TextCollection XXGotPenaltyFromActionWithYY = new TextCollection(17, new[]
            {
                "YY with a late tackle there, and the referee comes running. Yep, it's a penalty!",
                "Ouch, what a nasty tackle by YY! The ref points to the penalty mark!",
                "XX falls to the ground. Did YY even touch him? No matter, the ref seems set on giving a penalty!",
                "It looks like XX is practicing his falling skills! The referee seems to take the bait, and awards a questionable penalty.",
                "XX goes down in the box - the ref points to the spot!",
                "A penalty has been awarded from that foul tackle by YY!",
                "Penalty! The ref couldn't have had a clearer view of it!",
                "A penalty has been awarded! The ref waves away the protests!",
                "Surely not!? Yes! The ref points to the spot!",
                "Surely he dived? The ref stops the play... It's a penalty!",
                "It's a penalty! What a chance for XX and his team!",
            });
            /// <summary>
            /// Every one of these lines names the penalty taker as XX, and none uses YY.
            /// </summary>
            public static readonly TextCollection XXPreparingToTakeThePenalty = new TextCollection(18, new[]
            {
                "XX prepares to take the penalty...",
                "XX walks over to the penalty mark and places the ball...",
                "XX looks confident as he walks toward the spot. Can he keep his nerves in check?",
                "XX with the penalty...",
                "It's going to be XX that takes the penalty...",
                "XX steps up...",
                "XX steps ups confidently...",
                "XX places the ball on the spot...",
                "A goal-thirsty XX runs full pelt at this spot kick...",
                "Here comes XX with the penalty...",
                "The pressure is on XX. He begins his run-up..."
            });
            /// <summary>
            /// Every line names the heading player as XX, and none mentions the goalkeeper.
            /// </summary>
            public static readonly TextCollection XXHeadsAtGoalFromCorner = new TextCollection(19, new[]
            {
                "XX with the header!",
                "XX attempts to steer the ball toward the far side with his forehead...",
                "XX towers high in the box as forehead meets ball!",
                "XX climbs the highest and attempts a header!",
                "XX wins the ball in the air...!",
                "XX wins the header...!",
                "XX wins the aerial challenge...!",
                "XX out-jumps everyone...",
                "XX times his jump well...",
                "XX heads toward goal!",
                "XX powers a header at goal!",
                "XX with a powerful header!",
                "XX heads the ball toward goal!",
                "Header from XX!",
                "Met by the head of XX!",
                "XX with a diving header!",
                "XX meets the ball with a diving header!",
                "XX connects with a diving header!",
                "XX flies through the air to meet the ball!"
            });
            /// <summary>
            /// Only two lines use YY, so the goalkeeper's name appears rarely. "He tries the
            /// shot!!" and "Glorious chance for XX!" show how wording varies: the first names
            /// nobody, the second only the shooter.
            /// </summary>
            public static readonly TextCollection XXTriesShotAtYYNotLow = new TextCollection(20, new[]
            {
                "XX fires the cannon!",
                "Glorious chance for XX!",
                "He tries the shot!!",
                "XX pounds the ball toward goal!",
                "XX tries to sneak the ball past YY!",
                "XX attempts a shot!",
                "A straight shot from XX, can it get past YY?",
                "XX is just about within his usual shooting range, will he try the shot?",
                "XX finds a gap!",
                "XX has only the goalie to beat!",
                "XX is in the clear!",
                "XX shoots!",
                "XX with a wild swing at goal!",
                "XX hits a shot at goal!",
                "XX strikes it with fury!",
                "XX smashes it goalwards!",
                "A blistering effort on goal from XX!"
            });
            /// <summary>
            /// Despite the name, no line here contains YY. The goalkeeper's name is never shown for
            /// a long shot attempt, and "Can he even see the goalkeeper" refers to him without a
            /// token.
            /// </summary>
            public static readonly TextCollection XXTriesLongShotAtYY = new TextCollection(21, new[]
            {
                "XX tries a shot from range!",
                "XX with a long range shot!",
                "XX goes for goal from distance!",
                "XX goes for a long range shot! Can he even see the goalkeeper from over there??",
                "XX fires a spectacular shot from afar!",
                "XX hits a shot at goal!",
                "XX hits it low from distance!",
                "Hit low from long range by XX",
                "XX has a go from long range!",
                "XX bends it from long range!",
                "XX tries to curl one in from long range!",
                "XX tries his luck from distance!",
                "XX shoots a hopeful chance from long-range",
                "XX with a speculative long-range shot!",
                "There's no pressure on XX... He decides to have a crack from distance!",
                "Long-range effort from XX!",
                "XX goes for the piledriver!",
                "XX blasts it from distance!"
            });
            /// <summary>
            /// XX is the booked player, and YY the one he fouled. The second line uses only XX,
            /// while the others use both.
            /// </summary>
            public static readonly TextCollection YellowCardOneGivenToXXForTackleOnYY = new TextCollection(22, new[]
            {
                "Foul! A yellow card is being awarded to XX for that nasty tackle on YY",
                "Ouch. That's an awful tackle by XX. The ref grabs a yellow card from his pocket.",
                "XX trips YY and is shown the yellow card",
                "YY is tripped by XX. That's going to be a yellow card for XX.",
                "A nasty tackle. The ref is reaching for a card here. It's yellow! XX must be careful now."
            });
            /// <summary>
            /// Three lines, and each tells of a dismissal after a second booking. The second and
            /// third lines use only XX.
            /// </summary>
            public static readonly TextCollection YellowCardTwoGivenToXXForTackleOnYY = new TextCollection(23, new[]
            {
                "Foul! That's the second yellow card given to XX this match! He's off!",
                "Yellow card! XX is the unlucky recipient once again, this time for the nasty tackle of YY! He's off!",
                "Oh no... That's another horrible tackle by XX there. The ref shows him his second yellow card and sends him off!"
            });

            /// <summary>
            /// A single line. The counts in it (10 cards, two matches) are only text. The
            /// suspension rule itself lives wherever the cards are counted, so changing that rule
            /// means editing this wording too.
            /// </summary>
            public static readonly TextCollection YellowCardTenAccumulatedForXX  = new TextCollection(24, new[]
            {
                "XX has now accumulated 10 yellow cards and will be suspended from his club's next two matches."
            });
            /// <summary>
            /// XX is the shooter and YY the goalkeeper. Most lines name only YY. "Oh dear! That was
            /// a poor effort by XX..." names only the shooter. "Insane reflexes by YY!..." is the
            /// only line with both tokens.
            /// </summary>
            public static readonly TextCollection XXFailsShotRegularAtYYShotSaved = new TextCollection(25, new[]
            {
                "A weak attempt in the eyes of YY - easily picked up",
                "Amazing save by YY!",
                "An easy save by YY!",
                "Good positioning by YY, easy save",
                "YY read that play and positioned himself perfectly to stop the shot.",
                "Great intuition by YY, predicting the shot's path!",
                "Insane reflexes by YY! XX is left wondering how that shot didn't hit the net",
                "Off the post and straight at YY! Somehow, he manages to keep the ball in his possession!",
                "He tries to bend it inside the far post, but YY is equal to the task",
                "He gets his shot on goal, but YY is there to stop it",
                "He gets his shot on goal, but straight at YY",
                "Great goalkeeping by YY! Excellent save!",
                "YY charges down the shot!",
                "Oh dear! That was a poor effort by XX..."
            });
            /// <summary>
            /// The penalty-save lines. Several lines are worded exactly as in
            /// XXFailsShotRegularAtYYShotSaved, and "Fantastic stop by YY!" and the last line are
            /// the ones found only here.
            /// </summary>
            public static readonly TextCollection XXFailsPenaltyVsKeeperYYShotSaved = new TextCollection(26, new[]
            {
                "A weak penalty in the eyes of YY - easily picked up",
                "Amazing save by YY!",
                "Fantastic stop by YY!",
                "Great intuition by YY, predicting the direction of the penalty!",
                "Oh no, XX couldn't keep calm - a weak penalty easily handled by YY.",
                "Insane reflexes by YY! XX is left wondering how that shot didn't hit the net",
                "Off the post and straight at YY! Somehow, he manages to keep the ball in his possession!",
                "Great goalkeeping by YY! Excellent save!",
                "YY makes a great save to prevent an almost certain goal!!"
            });

            /// <summary>
            /// No line contains YY, so the conceding goalkeeper is never named despite the field's
            /// name. This list, XXScoresHeaderOnYY and XXScoresLongShotOnYY share much of their
            /// wording, so a change to a shared line may need repeating in the other two.
            /// </summary>
            public static readonly TextCollection XXScoresOnYY = new TextCollection(27, new[]
            {
                "GOAL XX!!! ",
                "GOAL XX! He makes it look easy!",
                "What a goal by XX!!",
                "THE CROWD GOES WILD! What a fantastic goal by XX!",
                "IT'S A GOAL! Controlled finish by XX!",
                "What an excellent shot by XX, the ball placed perfectly in the upper corner!",
                "IN OFF THE POST! XX runs to the corner flag and celebrates!",
                "IN OFF THE POST! Deafening roars fill the stadium as XX treats the crowd to his victory dance!",
                "XX scores!!",
                "XX finds the net!",
                "XX is the scorer!",
                "It's there, XX scores!",
                "That's in, XX scores!",
                "It's there, XX scores! He left the goalkeeper with no chance!",
                "Scored by XX! Clinical finishing!",
                "Goal!! XX looks like he enjoyed that one!",
                "Goal!! XX runs and slides to his knees! The fans are going wild!",
                "Goal!! XX kisses his shirt! He shows his love for the club!",
                "Goal!! XX made no mistake with the finish!",
                "Goal! XX sprints down the touchline and leaps in the air! The fans go crazy!",
                "Superb finish by XX! He's really showing his worth to the club!",
                "Goal!! XX runs to the fans, hands raised! The fans are being held back by stewards!",
                "Goal! XX runs with his arms out wide! He really enjoyed that one!",
                "Goal!! XX is mobbed by his teammates, congratulating him on a great goal!",
                "Goal!! XX celebrates with his teammates!",
                "Look at his face. Just look at his face! XX is ecstatic with that goal!!",
                "XX knew exactly where the goal was! A fine finish!",
                "Oh yes! It's there! XX. What a goal! The expression on his face sums up the feeling of fans everywhere!",
                "XX shows'em how it's done! A superb goal!"
            });
            /// <summary>
            /// The same lines as XXScoresOnYY except the sixth, which speaks of a header instead of
            /// a shot placed in the corner. Like that list, it never uses YY.
            /// </summary>
            public static readonly TextCollection XXScoresHeaderOnYY = new TextCollection(28, new[]
            {
                "GOAL XX!!! ",
                "GOAL XX! He makes it look easy!",
                "What a goal by XX!!",
                "THE CROWD GOES WILD! What a fantastic goal by XX!",
                "IT'S A GOAL! Controlled finish by XX!",
                "What an excellent header by XX!",
                "IN OFF THE POST! XX runs to the corner flag and celebrates!",
                "IN OFF THE POST! Deafening roars fill the stadium as XX treats the crowd to his victory dance!",
                "XX scores!!",
                "XX finds the net!",
                "XX is the scorer!",
                "It's there, XX scores!",
                "That's in, XX scores!",
                "It's there, XX scores! He left the goalkeeper with no chance!",
                "Scored by XX! Clinical finishing!",
                "Goal!! XX looks like he enjoyed that one!",
                "Goal!! XX runs and slides to his knees! The fans are going wild!",
                "Goal!! XX kisses his shirt! He shows his love for the club!",
                "Goal!! XX made no mistake with the finish!",
                "Goal! XX sprints down the touchline and leaps in the air! The fans go crazy!",
                "Superb finish by XX! He's really showing his worth to the club!",
                "Goal!! XX runs to the fans, hands raised! The fans are being held back by stewards!",
                "Goal! XX runs with his arms out wide! He really enjoyed that one!",
                "Goal!! XX is mobbed by his teammates, congratulating him on a great goal!",
                "Goal!! XX celebrates with his teammates!",
                "Look at his face. Just look at his face! XX is ecstatic with that goal!!",
                "XX knew exactly where the goal was! A fine finish!",
                "Oh yes! It's there! XX. What a goal! The expression on his face sums up the feeling of fans everywhere!",
                "XX shows'em how it's done! A superb goal!"
            });
            /// <summary>
            /// A mix of lines shared with XXScoresOnYY and lines about range. "A spectacular
            /// strike!!", "In off the post from that range!..." and "Superb goal! They'll be
            /// replaying that one for years!" use no token at all.
            /// </summary>
            public static readonly TextCollection XXScoresLongShotOnYY = new TextCollection(29, new[]
            {
                "GOAL XX!!! ",
                "GOAL XX! He makes it look easy!",
                "What a goal by XX!!",
                "THE CROWD GOES WILD! What a fantastic goal by XX!",
                "IN OFF THE POST! XX runs to the corner flag and celebrates!",
                "IN OFF THE POST! Deafening roars fill the stadium as XX treats the crowd to his victory dance!",
                "In off the post from that range! The crowd can't believe it!",
                "An incredible strike from XX!!",
                "A spectacular strike!!",
                "What a strike! Superb long shot by XX!",
                "Incredible! A long distance screamer from XX, what a scorcher!!",
                "Superb goal! They'll be replaying that one for years!",
                "What a piledriver by XX! Fantastic!",
                "WHAT A GOAL! That one will go down in history! Unbelievable strike from XX!!",
                "XX scores!!",
                "XX finds the net!",
                "Goal!! XX looks like he enjoyed that one!",
                "Goal!! XX runs and slides to his knees! The fans are going wild!",
                "Goal!! XX kisses his shirt! He shows his love for the club!",
                "Goal!! XX runs to the fans, hands raised! The fans are being held back by stewards!",
                "Goal! XX runs with his arms out wide! He really enjoyed that one!",
                "Goal!! XX is mobbed by his teammates, congratulating him on a great goal!",
                "Goal!! XX celebrates with his teammates!",
                "Look at his face. Just look at his face! XX is ecstatic with that goal!!",
                "XX knew exactly where the goal was! A fine finish!",
                "Oh yes! It's there! XX. What a goal! The expression on his face sums up the feeling of fans everywhere!",
                "XX shows'em how it's done! A superb goal!"
            });
            /// <summary>
            /// XX here is the goalkeeper who pushes the ball out. The first two lines name no one,
            /// speaking of "the keeper" and "the goalie" instead.
            /// </summary>
            public static readonly TextCollection XXStopsTheShotButGivesCorner = new TextCollection(30, new[]
            {
                "The keeper manages to get a hand in and nudges the ball outside the post. It's a corner.",
                "The goalie manages to get a hand in. It's a corner.",
                "A sensational reaction by XX as he manages to punch the ball over the bar. It'll be a corner.",
                "XX fists the ball away to a corner!",
                "XX manages to punch the ball away! It's a corner.",
                "XX decides against catching the ball and punches the ball to a corner!",
                "XX elected to punch the ball to a corner",
                "XX beats the ball away! It's a corner",
                "Saved by XX... But he has to push it away...",
                "XX makes no attempt to catch that. He pushes it to a corner."
            });
            /// <summary>
            /// A single line, so the second-half kick-off always reads the same apart from the
            /// name.
            /// </summary>
            public static readonly TextCollection XXKicksOffTheSecondHalf = new TextCollection(31, new[]
            {
                "XX kicks off the second half.",
            });
            /// <summary>
            /// A single line naming the player who starts the first overtime period.
            /// </summary>
            public static readonly TextCollection XXKicksOffTheFirstOvertimePeriod = new TextCollection(32, new[]
            {
                "XX starts the first overtime period.",
            });
            /// <summary>
            /// A single line. Its wording differs from the other kick-off texts, with XX receiving
            /// the ball rather than kicking off.
            /// </summary>
            public static readonly TextCollection XXKicksOffTheSecondOvertimePeriod = new TextCollection(33, new[]
            {
                "And the last period of the game is about to go off as XX receives the ball.",
            });
            /// <summary>
            /// A single line with no token. The "another two periods" wording matches the first and
            /// second overtime texts.
            /// </summary>
            public static readonly TextCollection EndSecondHalfIfOvertimeFollows = new TextCollection(34, new[]
            {
                "The second half comes to an end. We'll get another two periods in this match after a short break"
            });
            /// <summary>
            /// A single line with no token. Its "15 minutes" figure is only text.
            /// </summary>
            public static readonly TextCollection EndFirstOvertimePeriod = new TextCollection(35, new[]
            {
                "The first 15 minutes of overtime are over and the players are looking relieved to get a break"
            });
            /// <summary>
            /// A single line with no token, closing the second overtime period.
            /// </summary>
            public static readonly TextCollection EndSecondOvertimePeriod = new TextCollection(36, new[]
            {
                "The ref again blows his whistle, as the second overtime period concludes"
            });
            /// <summary>
            /// End-of-match lines for a game with goals. They use no tokens. GameEndedNoGoals
            /// differs only in its second line and in the full stop after "Final whistle", so pick
            /// between the two on whether the match had goals.
            /// </summary>
            public static readonly TextCollection GameEndedHadGoals = new TextCollection(37, new[]
            {
                "That's it! The ref calls it a day and goes off to collect his pay.",
                "The ref blows the whistle and there will be no more goals today",
                "Final whistle",
                "The ref looks at his watch... And blows the final whistle",
                "The ref signals the end of the game.",
                "There's the final whistle.",
                "The referee checks his watch. It's over!"
            });
            /// <summary>
            /// Seven half-time lines with no tokens, so nothing needs to be filled in.
            /// </summary>
            public static readonly TextCollection EndFirstHalf = new TextCollection(38, new[]
            {
                "The half-time whistle is blown.",
                "There's the half-time whistle.",
                "Half-time. The players take a small break to rest their legs.",
                "Half time",
                "That's half time",
                "The referee blows for half time",
                "That's the end of the first half"
            });
            /// <summary>
            /// The no-goal end-of-match lines. The second line is the only one that mentions the
            /// lack of goals, and the rest match GameEndedHadGoals word for word apart from the
            /// final full stop.
            /// </summary>
            public static readonly TextCollection GameEndedNoGoals = new TextCollection(39, new[]
            {
                "That's it! The ref calls it a day and goes off to collect his pay.",
                "The ref blows the whistle and there will, apparently, be no goals today",
                "Final whistle.",
                "The ref looks at his watch... And blows the final whistle",
                "The ref signals the end of the game.",
                "There's the final whistle.",
                "The referee checks his watch. It's over!"
            });
            /// <summary>
            /// XX is the heading player and YY the goalkeeper. Most lines name only YY, and "Insane
            /// reflexes by YY!..." is the only one with both.
            /// </summary>
            public static readonly TextCollection XXFailsHeaderAtYYShotSaved = new TextCollection(40, new[]
            {
                "An easy save by YY!",
                "Good positioning by YY, easy save",
                "YY read that play and positioned himself perfectly to stop the header.",
                "A weak attempt in the eyes of YY - easily picked up",
                "Amazing save by YY!",
                "Insane reflexes by YY! XX is left wondering how that header didn't hit the net",
                "Off the post and straight at YY! Somehow, he manages to keep the ball in his possession!",
                "He gets his header on target, but straight at YY",
                "YY cathes the ball",
                "That's easy for YY to get to",
                "YY gathers the ball with ease",
                "YY with a good catch",
                "It seems like YY has velcro on his gloves! Great catch!",
                "YY catches the ball well under pressure",
                "YY leaps and claims the ball",
                "YY claims the ball with some authority!"
            });
            /// <summary>
            /// A single line, the first of two staged attempts. BonusXXTriesFourthGoal carries the
            /// next one, so the two texts follow each other in the order third goal, then fourth
            /// goal.
            /// </summary>
            public static readonly TextCollection BonusXXTriesThirdGoal = new TextCollection(41, new[]
            {
                "XX strikes the ball, trying to get his team a third goal!"
            });
            /// <summary>
            /// A single line that speaks of striking "again", so it reads correctly only after
            /// BonusXXTriesThirdGoal.
            /// </summary>
            public static readonly TextCollection BonusXXTriesFourthGoal = new TextCollection(42, new[]
            {
                "XX strikes the ball again, trying to get his team a fourth goal!!"
            });
            /// <summary>
            /// No line contains YY, so the goalkeeper is never named for a missed penalty. "Oh no -
            /// the shot goes wide of the post" and "He's missed it!" name nobody.
            /// </summary>
            public static readonly TextCollection XXFailsPenaltyVsKeeperYYNotOnTarget = new TextCollection(43, new[]
            {
                "Oh no - the shot goes wide of the post",
                "Oh no - XX couldn't keep calm - the penalty's above the bar.",
                "XX misses the penalty!",
                "XX misses!",
                "He's missed it!",
                "No! He misses! XX misses!",
                "Anguish for XX. He misses!",
                "XX makes a mess of it!",
                "Oh no! XX has fluffed it!"
            });
            /// <summary>
            /// No line contains YY. The first six lines name nobody, and the last four name only
            /// the heading player.
            /// </summary>
            public static readonly TextCollection XXFailsHeaderAtYYNotOnTarget = new TextCollection(44, new[]
            {
                "The ball is sent wastefully over the bar.",
                "The header barely outside the post!",
                "The header just above the bar!",
                "The header goes well wide of the post",
                "A wasted opportunity",
                "High above the bar. He really should have done better.",
                "XX puts it well over!",
                "XX couldn't keep his header down!",
                "XX can't get over the ball to keep the header down",
                "XX puts it well over! He completely misjudged the header"
            });
            /// <summary>
            /// Misses wide of goal, kept apart from XXFailsShotAtYYOverTheBar, so the direction of
            /// the miss decides which collection is used. Only the first line uses YY. "The shot is
            /// well wide of the post" and the last two lines use no token.
            /// </summary>
            public static readonly TextCollection XXFailsShotAtYYNotOnTargetNotOverTheBar = new TextCollection(45, new[]
            {
                "He catches YY off his line, but XX's spectacular effort goes wide",
                "XX strikes it well enough - low, hard, but it whistles wide of the target",
                "The shot is well wide of the post",
                "Barely outside the post!",
                "A wasted opportunity",
                "XX bends the ball around the keeper, but can't quite get it back inside the post!",
                "Agonizingly close from XX",
                "But XX puts it well wide",
                "That's gone horribly wide",
                "XX puts it well wide. He looks angry with himself...",
                "XX puts it well wide. He apologises to his teammates...",
                "XX puts it well wide. He holds his head in his hands",
                "XX puts it well wide. He kicks the ground in frustration",
                "XX puts it wide!",
                "XX misses the target!",
                "XX sends the ball wide!",
                "XX skews the ball wide",
                "XX gets his angles wrong there",
                "Just wide by XX!",
                "XX sends the ball inches wide of the goal!",
                "That was close from XX!",
                "That's just inches wide. So close for XX!",
                "Not far away from XX! That'll give him some confidence!",
                "XX skims the post! So close!",
                "The shot clips the post and goes wide!",
                "The shot strikes the foot of the post and goes out!"
            });
            /// <summary>
            /// Backward passes, where XX is the passer and YY the receiver. Three lines ("XX looks
            /// at YY...", "XX sends the ball in the direction of YY", "XX sends the ball toward
            /// YY") also appear in TryPassFromXXToYYNotDefensive, so the same line can show for
            /// either kind of pass.
            /// </summary>
            public static readonly TextCollection TryPassFromXXToYYDefensive = new TextCollection(46, new[]
            {
                "XX with a pass back to YY",
                "XX opts for a pass back to YY",
                "XX looks at YY and puts his foot to the ball",
                "XX sends the ball in the direction of YY",
                "XX sends the ball toward YY",
                "XX is lacking options and tries a defensive pass to YY",
            });

            /// <summary>
            /// A single line naming both the dribbler and the defender he passed, worded as a
            /// breakaway toward goal.
            /// </summary>
            public static readonly TextCollection XXSuccessfullyDribblesYYMidfielderOrAttackerSpecial = new TextCollection(47, new[]
            {
                "XX pulls off an incredible dribble! He has passed YY and is heading for goal!"
            });

            /// <summary>
            /// A single line naming one player, XX, who joins the corner.
            /// </summary>
            public static readonly TextCollection DefenderXXIsJoiningCorner = new TextCollection(48, new[]
            {
                "XX has been running all the way up to join in on this corner!!"
            });

            /// <summary>
            /// XX is the player who stops the corner. Every line uses XX and none uses YY,
            /// mirroring PassInterceptedByXX.
            /// </summary>
            public static readonly TextCollection CornerInterceptedByXX = new TextCollection(49, new[]
            {
                "XX saw that play coming and intercepted the corner elegantly",
                "That corner was no match for XX. Easy intercept.",
                "Corner denied by XX",
                "XX read that corner attempt easily",
                "Not good enough - XX intercepts!",
                "Not the precision he was hoping for. The ball is easily picked up by XX",
                "Looks like he asked too much of his teammates there. XX intercepts the corner.",
                "XX intercepts the corner",
                "XX does well to spot and intercept the corner",
                "XX did well to intercept that corner",
                "XX reads the game well and intercepts the corner",
                "XX shows great composure and intercepts the corner!",
                "No problem for XX in intercepting that corner"
            });

            /// <summary>
            /// No line contains XX, so the long-range shooter is never named when the shot is
            /// saved. YY, the goalkeeper, appears in every line but the last two, which name
            /// nobody.
            /// </summary>
            public static readonly TextCollection XXFailsShotLongAtYYShotSaved = new TextCollection(50, new[]
            {
                "A weak attempt in the eyes of YY - easily picked up",
                "Good save by YY!",
                "An easy save by YY!",
                "Good positioning by YY, easy save",
                "YY read that play and positioned himself perfectly to stop the shot.",
                "Great intuition by YY, predicting the shot's path!",
                "He gets his shot on goal, but YY is there to stop it",
                "He gets his shot on goal, but straight at YY",
                "Unlucky! He struck it well from that far!",
                "An amazing strike from afar! He deserved a goal"
            });
            /// <summary>
            /// Five lines for a low shot, and all of them name only the shooter.
            /// XXTriesShotAtYYNotLow holds the other kind of shot.
            /// </summary>
            public static readonly TextCollection XXTriesShotAtYYLow = new TextCollection(51, new[]
            {
                "XX shoots hard and low!",
                "XX drives it low at the goal!",
                "XX fires it hard and low!",
                "XX attempts a grass-cutter!",
                "XX blasts it low and hard!!",
            });
            /// <summary>
            /// Misses over the bar. Only "That's well over from XX! YY looks relieved" uses YY, and
            /// "The ball is sent wastefully over the bar." and "The shot hits the woodwork... And
            /// goes over!" name nobody.
            /// </summary>
            public static readonly TextCollection XXFailsShotAtYYOverTheBar = new TextCollection(52, new[]
            {
                "The ball is sent wastefully over the bar.",
                "XX blazes it over the bar!",
                "XX scoops it well over!",
                "That's well over from XX! YY looks relieved",
                "XX skims the bar! So close!",
                "XX puts it narrowly over!",
                "XX was close there! The ball skimmed the top of the bar!",
                "So close from XX! It grazes the top of the bar!",
                "So close from XX! That's only just over the bar!",
                "The shot hits the woodwork... And goes over!",
                "XX almost took out a plane with that ball!",
                "XX skies it! He looks disappointed with that effort"
            });
            /// <summary>
            /// Three short lines, each naming only the player carrying the ball.
            /// </summary>
            public static readonly TextCollection XXFreeMoveUpwards = new TextCollection(53, new[]
            {
                "XX carries the ball forward",
                "XX is on a run!",
                "XX has some space"
            });
            /// <summary>
            /// Four lines, each naming only the unmarked attacker and using no YY.
            /// </summary>
            public static readonly TextCollection XXAttackerIsFree = new TextCollection(54, new[]
            {
                "XX seems to be in the clear!",
                "XX is unmarked!",
                "XX finds himself with some room!",
                "XX has no one around him!"
            });
        }
    }
}
