/*
 * Holds one player's data for JSON exchange through Newtonsoft, with each property written under
 * its short JsonProperty key, and derives display values from those stored fields. Rating takes
 * the highest of the four position ratings, IsForSale tests the listing ticks, and the name
 * properties prefer a non-empty Alias over first and last name. ShortenedName and
 * VeryShortenedName both split FullName on spaces.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Sidelines.ViewModels
{
	public class PlayerVm : IBasicPlayerVm
	{
		[JsonProperty("a")]
		public Guid Guid { get; set; }
		
		[JsonProperty("b")]
		public string FirstName { get; set; }
		
		[JsonProperty("c")]
		public string LastName { get; set; }
		
		[JsonProperty("d")]
		public string Alias { get; set; }
		
		[JsonProperty("e")]
		public byte PositionId { get; set; }

		[JsonProperty("g")]
		public byte CurrentRosterNumber { get; set; }
		
		[JsonProperty("h")]
		public short RatingOld { get; set; }
		
		[JsonProperty("i")]
		public int Salary { get; set; }
		
		[JsonProperty("j2")]
		public long ValueLong { get; set; }
		
		/// <summary>
		/// IsForSale treats any positive value here as listed, so the default of 0 means not for
		/// sale.
		/// </summary>
		[JsonProperty("l2")]
		public long ListedForSaleDateUtcTicks { get; set; }
		
		[JsonProperty("m2")]
		public long MarketPriceLong { get; set; }
		
		[JsonProperty("n")]
		public int NumGoalsCurrentClub { get; set; }
		
		[JsonProperty("o")]
		public int NumGamesCurrentClub { get; set; }
		
		[JsonProperty("p")]
		public int NumGoalsCareer { get; set; }
		
		[JsonProperty("q")]
		public int NumGamesCareer { get; set; }
		
		[JsonProperty("r")]
		public byte NumGamesInjured { get; set; }
		[JsonProperty("r2")]
		public byte NumGamesBanned { get; set; }
		[JsonProperty("r3")]
		public byte NumYellowCardsAccumulated { get; set; }
		
		/// <summary>
		/// Skills has no initializer, so it stays null when the JSON omits key "t".
		/// </summary>
		[JsonProperty("t")]
		public short[] Skills { get; set; }

		[JsonProperty("u")]
		public int NumAssistsCurrentClub { get; set; }
		
		[JsonProperty("v")]
		public int NumAssistsCareer { get; set; }

		[JsonProperty("a1")]
		public byte TrainingSkillId { get; set; }
		
		[JsonProperty("a2")]
		public short TrainerId { get; set; }
		
		[JsonProperty("a4")]
		public byte LastTrainingIncrease { get; set; }
		
		[JsonProperty("a5")]
		public short LastTrainerId { get; set; }
		
		[JsonProperty("a6")]
		public byte LastTrainingResultId { get; set; }
		
		[JsonProperty("a7")]
		public byte LastTrainingSkillId { get; set; }
		
		[JsonProperty("a8")]
		public short LastTrainingSkillOldVal { get; set; }

		[JsonProperty("b1")]
		public long EarliestResellTimeUtcTicks { get; set; }
		
		[JsonProperty("b2")]
		public long EarliestSackTimeUtcTicks { get; set; }
		
		[JsonProperty("b3")]
		public byte GkPct { get; set; }
	    
		[JsonProperty("b4")]
		public byte DefPct { get; set; }
	    
		[JsonProperty("b5")]
		public byte MidPct { get; set; }
	    
		[JsonProperty("b6")]
		public byte AttPct { get; set; }
		
		[JsonProperty("b7")]
		public short RaiseLvl { get; set; }
		
		[JsonProperty("b8")]
		public byte NumLeagueMatchesLeftBeforeRaiseFree { get; set; }
		
		[JsonProperty("b9")]
		public string TransferHistoryJson { get; set; }
		
		[JsonProperty("c1")]
		public int NumShotsConcededClub { get; set; }
		
		[JsonProperty("c2")]
		public int NumShotsConcededCareer { get; set; }
		
		[JsonProperty("c3")]
		public int NumShotsStoppedClub { get; set; }
		
		[JsonProperty("c4")]
		public int NumShotsStoppedCareer { get; set; }
		
		[JsonProperty("c5")]
		public int NumCleanSheetsClub { get; set; }
		
		[JsonProperty("c6")]
		public int NumCleanSheetsCareer { get; set; }
		
		[JsonProperty("c7")]
		public bool IsInInitialClub { get; set; }
		
		[JsonProperty("c8")]
		public bool IsYouthWaitingToBeSigned { get; set; }
		
		[JsonProperty("d1")]
		public short GkRating { get; set; }
		
		[JsonProperty("d2")]
		public short DefRating { get; set; }
		
		[JsonProperty("d3")]
		public short MidRating { get; set; }
		
		[JsonProperty("d4")]
		public short AttRating { get; set; }
		
		/// <summary>
		/// Takes the largest of the four ratings, e.g. Gk 10, Def 55, Mid 72, Att 60 gives 72. It
		/// has no JsonIgnore, so Newtonsoft writes it out, but with no setter it is not read back.
		/// </summary>
		public short Rating => Math.Max(Math.Max(Math.Max(GkRating, DefRating), MidRating), AttRating);
		
		public bool IsForSale()
		{
			// Strictly greater than zero, so zero or negative ticks count as not for sale.
			return ListedForSaleDateUtcTicks > 0;
		}
		
		[JsonIgnore]
		public string FullName
		{
			get
			{
				// Only null or "" falls through, so an all-space Alias is returned as it is. A
				// null FirstName or LastName concatenates as empty, e.g. " Smith".
				if (String.IsNullOrEmpty(Alias))
					return FirstName + " " + LastName;
				return Alias;
			}
		}
		
		[JsonIgnore]
		public string FirstNameOrAlias
		{
			get
			{
				// Same Alias test as FullName, so the two properties always agree on whether the
				// alias is used.
				if (String.IsNullOrEmpty(Alias))
					return FirstName;
				return Alias;
			}
		}
		
		[JsonIgnore]
		public string ShortenedName
		{
			get
			{
				// Splits on single spaces, e.g. "John Paul Smith" gives "J. Smith", while a
				// one-word alias such as "Pele" is returned whole.
				var splitted = FullName.Split(' ');
				if (splitted.Length == 1)
				    return splitted[0];
				return splitted[0].Substring(0, 1) + ". " + splitted.Last();
			}
		}
		
		[JsonIgnore]
		public string VeryShortenedName
		{
			// Returns the last space-separated word, e.g. "John Paul Smith" gives "Smith", and a
			// single word comes back unchanged.
			get { return FullName.Split(' ').Last(); }
		}
	}
}
