/*
 * Gives each outcome of a request a fixed integer code, held as public constants on a class with
 * no other members. Failure is 0 and Success is 1; every other code names one reason a request was
 * refused, grouped loosely by feature in rising numeric ranges. Values rise in declaration order
 * and none repeats, so a received number maps back to exactly one name. Because they are const,
 * each value is copied into any compiled code that reads it, so changing a number means rebuilding
 * every consumer.
 */
namespace Sidelines.Shared
{
    public class ResultCode
    {
        /// <summary>Result.ErrorMessage is a user-safe message</summary>
        public const int Failure                                           = 0;

        /// <summary>
        /// Success is 1, not 0, so an int left at its default value of 0 reads as Failure rather
        /// than as success.
        /// </summary>
        public const int Success                                           = 1;
        /// <summary>Allows client to detect and shows friendly retry dialog</summary>

        public const int TooManyRequests                                   = 3;

        /// <summary>
        /// Codes below 10 cover general outcomes; feature-specific codes start at 10.
        /// </summary>
        public const int AccountAlreadyCreated                             = 5;

        /// <summary>
        /// Codes 10 through 50 report a bad or mismatched id: manager, player in or out of the
        /// squad, player for sale, position, playstyle, roster and formation.
        /// </summary>
        public const int ManagerIdInvalid                                  = 10;

        public const int PlayerIdNotInSquad                                = 15;

        public const int PlayerIdIsInSquad                                 = 20;

        public const int PlayerIdNotForSale                                = 25;

        public const int PositionIdInvalid                                 = 30;

        /// <summary>
        /// Playstyle.FromId falls back to Balanced for an unknown id instead of producing this
        /// code.
        /// </summary>
        public const int PlaystyleIdInvalid                                = 40;

        public const int RosterIdInvalid                                   = 45;

        public const int FormationIdInvalid                                = 50;

        /// <summary>
        /// Assistant codes run from 55 to 72; 66, 71 and 72 sit just after the round values 65 and
        /// 70.
        /// </summary>
        public const int AssistantIdInvalid                                = 55;

        public const int AssistantNotHired                                 = 60;

        public const int AssistantAlreadyHired                             = 65;

        public const int AssistantWontWorkInDivision                       = 66;

        public const int AssistantIsOnScoutMission                         = 70;

        public const int AssistantCantBeSackedWhileHasFoundPlayer          = 71;

        public const int AssistantCantBeEngagedWhileHasFoundPlayer         = 72;

        /// <summary>
        /// Pub codes span 75 through 119, with 116 to 119 for friendly matches squeezed in before
        /// the squad block at 120.
        /// </summary>
        public const int PubIdInvalid                                      = 75;

        public const int YouAreNotInAPub                                   = 80;

        public const int YouAreAlreadyInAPub                               = 85;

        public const int PubIsClosed                                       = 90;

        public const int PubIsFull                                         = 95;

        public const int OnPubCooldownFromBeingKicked                      = 100;

        public const int PubTargetMemberUnknown                            = 105;

        public const int PubInsufficientPermission                         = 110;

        public const int PubTargetCantBeFurtherPromotedOrDemoted           = 115;

        public const int PubYouHaveAnotherFriendlyPending                  = 116;

        public const int PubFriendlyInviteNotFound                         = 117;

        public const int PubFriendlyMatchExpired                           = 118;

        public const int PubCantFriendlyMatchYourselfDude                  = 119;

        /// <summary>
        /// Squad-size codes are 120, 121 and 125; 121 covers the case where pending sale listings
        /// could cut the squad too far.
        /// </summary>
        public const int SquadCantLoseMorePlayers                          = 120;

        public const int SquadWouldLoseTooManyPlayersIfListingsSell        = 121;

        public const int SquadIsFull                                       = 125;

        /// <summary>
        /// 130 concerns one player in the match queue, while 145 concerns the current roster as a
        /// whole.
        /// </summary>
        public const int PlayerIsQueuedForMatch                            = 130;

        public const int PlayerForSaleCantBeOnRoster                       = 131;

        /// <summary>Ex: can't queue with a mix of not-injured and injured players on the roster</summary>
        public const int ActionRequiresNonInjuredPlayer                    = 140;

        /// <summary>Ex: can't queue with a mix of not-banned and b on the roster</summary>
        public const int ActionRequiresNonBannedPlayer                     = 141;

        public const int CurrentRosterIsQueuedForMatch                     = 145;

        /// <summary>
        /// Codes 150 to 220 are general checks: no match found, division too low, flood protection,
        /// locked feature, name and description checks, email, codes, cash, tokens and cooldown.
        /// </summary>
        public const int NoObjectIsMatchingCriteria                        = 150;

        public const int NotGoodEnoughDivision                             = 155;

        public const int MessageStoppedByFloodProt                         = 160;

        public const int FeatureNotUnlocked                                = 170;

        public const int NameUnavailable                                   = 175;

        public const int NameUnacceptable                                  = 180;

        public const int DescriptionUnacceptable                           = 185;

        public const int EmailInvalid                                      = 190;

        /// <summary>
        /// 191 sits next to 190 so the two email-lookup failures stay adjacent.
        /// </summary>
        public const int EmailNotFound                                     = 191;

        public const int EmailTaken                                        = 195;

        public const int CodeInvalid                                       = 200;

        public const int CodeExpired                                       = 205;

        public const int NotEnoughCash                                     = 210;

        public const int NotEnoughTokens                                   = 215;

        public const int ActionIsOnCooldown                                = 220;

        /// <summary>
        /// Queue-entry checks run from 225 to 246; 235 and 236 sit between the incomplete-roster
        /// code and the corner-taker code.
        /// </summary>
        public const int QueueRosterIncomplete                             = 225;

        /// <summary>To keep from conflating w/ QueueRosterIncomplete b/c maybe player has a roster with empty GK spot and all penalty slots minus one filled: so though ros. slots are all full, 1 of 6x shootout slots is still unfilled and should be flagged w/ special message to that effect.</summary>
        public const int QueueRosterMissingPenaltyTaker                    = 235;

        /// <summary>Only flagged for caught cheaters dude ....</summary>
        public const int QueueRosterHasDuplicatePlayerIds                  = 236;

        /// <summary>
        /// 240 and 241 flag a single missing role on a roster whose slots may otherwise be filled.
        /// </summary>
        public const int QueueRosterMissingCornerTaker                     = 240;

        public const int QueueRosterMissingCaptain                         = 241;

        public const int QueueDisabledWhileHasFriendlyInvite               = 242;

        public const int QueueFormationInvalid                             = 243;

        public const int QueueMatchingUnavailable                          = 244;

        /// <summary>
        /// 245 asks the manager to wait after a recent match, unlike 220, which is a general action
        /// cooldown.
        /// </summary>
        public const int QueueRecentlyMatchedAndMustWait                   = 245;

        public const int QueueDivisionEntryHasErrors                       = 246;

        /// <summary>
        /// Price codes are 250, 252 and 253; 250 covers a price that is invalid as such, separate
        /// from the too-low and too-high bounds.
        /// </summary>
        public const int PriceInvalid                                      = 250;

        public const int PriceTooLow                                       = 252;

        public const int PriceTooHigh                                      = 253;

        /// <summary>
        /// Pub settings validation uses 255, 260 and 265.
        /// </summary>
        public const int PubDivisionRequirementInvalid                     = 255;

        public const int PubMemberCountLimitInvalid                        = 260;

        public const int PubOpenStateInvalid                               = 265;

        /// <summary>
        /// 270 reports maintenance in progress; 606 is the separate code for maintenance coming
        /// soon.
        /// </summary>
        public const int IsMaintenance                                     = 270;

        /// <summary>
        /// 275 and 280 are the merit claim codes.
        /// </summary>
        public const int RequirementsNotMet                                = 275;

        public const int MeritAlreadyCompleted                             = 280;

        /// <summary>
        /// 295 differs from 50: the formation id is known but not yet unlocked.
        /// </summary>
        public const int FormationIdNotUnlocked                            = 295;

        public const int ChangeEmailEmailMismatch                          = 320;

        /// <summary>
        /// Scouting codes run from 340 to 360.
        /// </summary>
        public const int CantAffordScoutMissionSalary                      = 340;

        public const int CantSignScoutedPlayerBecauseFoundNoPlayer         = 345;

        public const int CantAffordToSignScoutedPlayer                     = 350;

        public const int AssistantDidNotFindPlayer                         = 360;

        public const int SkillsDecayBecauseCannotAffordWages               = 370;

        /// <summary>
        /// 375 and 376 are opposite stadium-upgrade states, so one check uses one and the reverse
        /// check the other.
        /// </summary>
        public const int StadiumIsAlreadyUpgrading                         = 375;

        public const int StadiumIsNotUpgrading                             = 376;

        /// <summary>
        /// Market and roster-sale codes are 380 to 382, 425, 426, 635 and 685.
        /// </summary>
        public const int PlayerIsAlreadyForSale                            = 380;

        public const int PlayerRatingIsTooLowForMarket                     = 381;

        public const int PlayerWithRaiseCanNotBeSoldOrSacked               = 382;

        public const int NoMatchingCashOfferId                             = 390;

        /// <summary>
        /// Sponsor deal codes run from 405 to 410.
        /// </summary>
        public const int NoSponsorDealSigned                               = 405;

        public const int SponsorDealIdInvalid                              = 406;

        public const int SponsorDealAlreadyActive                          = 407;

        public const int SponsorDealBonusAlreadyClaimed                    = 408;

        public const int SponsorDealHasNoBonus                             = 409;

        public const int CurrentSponsorDealHasClaimableBonus               = 410;

        public const int PlayerCanNotBeResoldYet                           = 425;

        public const int PlayerCanNotBeSackedYet                           = 426;

        /// <summary>
        /// Store purchase codes run from 500 to 503.
        /// </summary>
        public const int PurchaseWasCanceled                               = 500;

        public const int PurchaseIsPendingApproval                         = 501;

        public const int PurchasedProductIsAlreadyRewarded                 = 502;

        /// <summary>Apple in-app purchases require general error states ... </summary>
        public const int PurchaseFailedGeneral                             = 503;

        /// <summary>
        /// 510 is the general refusal while queued; 130 and 145 name the player or roster that is
        /// queued.
        /// </summary>
        public const int CantDoThatWhileInMatchQueue                       = 510;

        public const int VerificationIdInvalid                             = 520;

        /// <summary>
        /// Quest codes run from 531 to 534.
        /// </summary>
        public const int QuestExpired                                      = 531;

        public const int QuestAlreadyDelivered                             = 532;

        public const int QuestAlreadyAccepted                              = 533;

        public const int QuestCriteriaNotMet                               = 534;

        /// <summary>
        /// Trainer codes run from 540 to 544.
        /// </summary>
        public const int TrainerAlreadyHired                               = 540;

        public const int MaxNumTrainersHired                               = 541;

        public const int TrainerIdInvalid                                  = 542;

        public const int TrainerIdNotHired                                 = 543;

        public const int TrainingInvalidSkillId                            = 544;

        /// <summary>
        /// Season, server and spectating codes: 550, 560, 570 and 571.
        /// </summary>
        public const int IsBetweenSeasons                                  = 550;

        public const int ServerBusyMatchingPaused                          = 560;

        public const int SpectateMatchNotFound                             = 570;

        public const int SpectateDisabledWhileHasFriendlyInvite            = 571;

        public const int HealthClubIsAtMaxLevel                            = 580;

        /// <summary>
        /// Tournament codes run from 601 to 605, with 606 for the maintenance pause on match
        /// requests.
        /// </summary>
        public const int Tournament3AlreadyJoined                          = 601;

        public const int Tournament3RequirementsNotMet                     = 602;

        public const int Tournament3SignupClosed                           = 603;

        public const int Tournament3Full                                   = 604;

        public const int Tournament3RequestMatchPaused                     = 605;

        public const int RequestMatchPausedBecauseMaintenanceSoon          = 606;

        /// <summary>
        /// Referral codes are 610, 611 and 613.
        /// </summary>
        public const int ReferralCodeInvalid                               = 610;

        public const int ReferralCodeInUse                                 = 611;

        public const int ReferrerDataUnavailable                           = 613;

        /// <summary>
        /// Starting-team selection codes run from 620 to 624; 624 asks for a retry rather than
        /// reporting bad input.
        /// </summary>
        public const int ChooseStartingTeamIncorrectPlayerCount            = 620;

        public const int ChooseStartingTeamAlreadyPerformed                = 621;

        public const int ChooseStartingTeamNonOwnedPlayerGuidProvided      = 622;

        public const int ChooseStartingTeamInvalidBaseTeam                 = 623;

        public const int ChooseStartingTeamPleaseRetry                     = 624;

        public const int InvalidInput                                      = 630;

        public const int ActionUnavailableOnMarketedPlayers                = 635;

        /// <summary>Because player from D6 who failed majors only is like a bonafide recycled natural retread: may only instant-promote to D5 via pub win.</summary>
        public const int InstantPromotionEcoReqNotMet                      = 640;

        /// <summary>
        /// Codes 645 to 655 cover the wage-raise cap, bot teams and a general limit.
        /// </summary>
        public const int RaiseMaxWagesReached                              = 645;

        public const int BotTeamShouldBeDeleted                            = 650;

        public const int LimitReached                                      = 655;

        /// <summary>
        /// Weekly codes run from 660 to 680 in steps of 5.
        /// </summary>
        public const int WeeklyPrevAttemptNotComplete                      = 660;

        public const int WeeklyAllAttemptsCompleted                        = 665;

        public const int WeeklyRequiresD6OrBetter                          = 670;

        public const int WeeklyUnavailable                                 = 675;

        public const int WeeklyMgrIsNotYetParticipating                    = 680;

        public const int PlayerLegendCannotBeSoldOrSacked                  = 685;

        /// <summary>
        /// 690 is the highest value so far, so a new code would take the next free number above it.
        /// </summary>
        public const int ActionRequiresAppUpdate                           = 690;
    }
}
