/*
 * Models one garden plant: its species, growth status, water and health counters, and timers for
 * planting, pulling up and shaking, plus its inventory button. GetImageLocation maps a species and
 * status to an image path. Load acquires the image for every stage at once, and Unload releases
 * them and clears the button icon. TickDayComplete is the daily step: it adjusts health from
 * water, advances a healthy plant from Seed to Sprout to Bloom or from Wilted back to Bloom, and
 * wilts or kills mature flowers left dry. It then uses one unit of water. The text properties turn
 * health, water and party members into display strings.
 */
using System;
using System.IO;
using Clunky;

namespace TheGame
{
	public class GardenFlower
	{
		public enum Status
		{
			Unaquired,
			Seed,
			Sprout,
			Bloom,
			Wilted,
			Dead,
		}

		public enum Species
		{
			Unknown,
			Lily,
			Elderflower,
			MorningGlory,
			Daisy,
			Marigold,
			Sunflower,
			Pansy,
			Lavender,
			PassionFlower,
			Rose,
			Cactus,
			Firethorn,
			VenusFlytrap,
			SeaHolly,
			Sundew,
			Snapdragon,
			Succulent,
			Orchid,
			Dandelion,
		}

		/// <summary>
		/// A buried flower counts as planted only when its status is also not Unaquired (see
		/// IsPlanted).
		/// </summary>
		public bool isBuried;
		public Species species;
		public Status status;
		public FightMove move;
		/// <summary>
		/// Comma-separated names; null means none (see GetPartyNameList).
		/// </summary>
		public string partyMember;
		public Image seedImage;
		public Image sproutImage;
		public Image bloomImage;
		public Image wiltedImage;
		public Image deadImage;
		public GUIButton inventoryButton;
		public GUIImage inventoryButtonIcon;

		public IntVector2 position = IntVector2.Zero;
		public Vector2 plantingStartPosition = Vector2.Zero;
		/// <summary>
		/// The Is… properties treat a positive remaining time as the action being in progress.
		/// </summary>
		public float plantingTimeRemaining;
		public float pullupTimeRemaining;
		public float shakeTimeRemaining;
		public int shakeDirection = 1;

		public int water;
		public int health;
		/// <summary>
		/// Threshold for "Strong" and for advancing growth. It equals MaxHealth, so both mean full
		/// health.
		/// </summary>
		static readonly int goodHealth = 3;

		public GardenFlower( Species spec, string forWho, FightMove m )
		{
			species = spec;
			partyMember = forWho;
			move = m;
			// Building a flower also builds its inventory button and icon through GardenUI.
			inventoryButton = GardenUI.CreateInventoryButton( this, out inventoryButtonIcon );
		}

		/// <summary>
		/// Some display names differ from the enum: Sundew shows "Cape Sundew", Orchid shows
		/// "Dragon Orchid" and Dandelion shows "Weed".
		/// </summary>
		public string FlowerName
		{
			get{
				switch( species )
				{
					case Species.Lily: return "Lily";
					case Species.Elderflower: return "Elderflower";
					case Species.MorningGlory: return "Morning Glory";
					case Species.Daisy: return "Daisy";
					case Species.Marigold: return "Marigold";
					case Species.Sunflower: return "Sunflower";
					case Species.Pansy: return "Pansy";
					case Species.Lavender: return "Lavender";
					case Species.PassionFlower: return "Passion Flower";
					case Species.Rose: return "Rose";
					case Species.Cactus: return "Cactus";
					case Species.Firethorn: return "Firethorn";
					case Species.VenusFlytrap: return "Venus Flytrap";
					case Species.SeaHolly: return "Sea Holly";
					case Species.Sundew: return "Cape Sundew";
					case Species.Snapdragon: return "Snapdragon";
					case Species.Succulent: return "Succulent";
					case Species.Orchid: return "Dragon Orchid";
					case Species.Dandelion: return "Weed";
					case Species.Unknown: default: return "Unknown";
				}
			}
		}

		public string InventoryName
		{
			get{
				// Only seeds get the suffix, for example "Rose Seed".
				return status == Status.Seed ? FlowerName + " Seed" : FlowerName;
			}
		}

		/// <summary>
		/// Returns null for Unaquired and for any species without a mapping, such as Unknown. Other
		/// results have the form Image/garden/name.
		/// </summary>
		public static string GetImageLocation( Species species, Status status )
		{
			string imgName = null;

			if( status == Status.Unaquired )
				return null;

			// Species share four seed images. For example, Rose maps to type 3, which gives
			// "seed3". Species left at type 0 give no seed image.
			if( status == Status.Seed )
			{
				int type = 0;
				switch( species )
				{
					case Species.Lily: type = 1; break;
					case Species.Elderflower: type = 2; break;
					case Species.MorningGlory: type = 2; break;
					case Species.Daisy: type = 4; break;
					case Species.Marigold: type = 4; break;
					case Species.Sunflower: type = 2; break;
					case Species.Pansy: type = 3; break;
					case Species.Lavender: type = 4; break;
					case Species.PassionFlower: type = 1; break;
					case Species.Rose: type = 3; break;
					case Species.Cactus: type = 3; break;
					case Species.Firethorn: type = 3; break;
					case Species.VenusFlytrap: type = 3; break;
					case Species.SeaHolly: type = 4; break;
					case Species.Sundew: type = 3; break;
					case Species.Snapdragon: type = 3; break;
					case Species.Succulent: type = 1; break;
					case Species.Orchid: type = 1; break;
					case Species.Dandelion: type = 2; break;
				}

				switch( type )
				{
					case 1: imgName = "seed1"; break;
					case 2: imgName = "seed2"; break;
					case 3: imgName = "seed3"; break;
					case 4: imgName = "seed4"; break;
				}
			}

			// Every species shares one sprout image.
			if( status == Status.Sprout )
			{
				imgName = "sprout";
			}

			// Cactus, Venus Flytrap, Sundew and Succulent set their own dead image directly. Their
			// type stays 0, so the second switch leaves that name alone.
			if( status == Status.Dead )
			{
				int type = 0;
				switch( species )
				{
					case Species.Lily: type = 3; break;
					case Species.Elderflower: type = 2; break;
					case Species.MorningGlory: type = 1; break;
					case Species.Daisy: type = 3; break;
					case Species.Marigold: type = 3; break;
					case Species.Sunflower: type = 2; break;
					case Species.Pansy: type = 1; break;
					case Species.Lavender: type = 3; break;
					case Species.PassionFlower: type = 1; break;
					case Species.Rose: type = 3; break;
					case Species.Cactus: imgName = "cactusDead"; break;
					case Species.Firethorn: type = 3; break;
					case Species.VenusFlytrap: imgName = "venusFlytrapDead"; break;
					case Species.SeaHolly: type = 2; break;
					case Species.Sundew: imgName = "sundewDead"; break;
					case Species.Snapdragon: type = 1; break;
					case Species.Succulent: imgName = "succulentDead"; break;
					case Species.Orchid: type = 2; break;
					case Species.Dandelion: type = 2; break;
				}

				switch( type )
				{
					case 1: imgName = "deadFlower1"; break;
					case 2: imgName = "deadFlower2"; break;
					case 3: imgName = "deadFlower3"; break;
				}
			}

			// Bloom and Wilted share a base name, and Wilted appends "Wilted", so Rose gives
			// "roseWilted". Cactus and Dandelion reuse their bloom image when wilted.
			if( status == Status.Bloom || status == Status.Wilted )
			{
				bool hasWiltedVariant = true;
				switch( species )
				{
					case Species.Lily: imgName = "lily"; break;
					case Species.Elderflower: imgName = "elderflower"; break;
					case Species.MorningGlory: imgName = "morningGlory"; break;
					case Species.Daisy: imgName = "daisy"; break;
					case Species.Marigold: imgName = "marigold"; break;
					case Species.Sunflower: imgName = "sunflower"; break;
					case Species.Pansy: imgName = "pansies"; break;
					case Species.Lavender: imgName = "lavender"; break;
					case Species.PassionFlower: imgName = "passionFlower"; break;
					case Species.Rose: imgName = "rose"; break;
					case Species.Cactus: imgName = "cactus"; hasWiltedVariant = false; break;
					case Species.Firethorn: imgName = "firethorn"; break;
					case Species.VenusFlytrap: imgName = "venusFlytrap"; break;
					case Species.SeaHolly: imgName = "seaHolly"; break;
					case Species.Sundew: imgName = "sundew"; break;
					case Species.Snapdragon: imgName = "snapdragon"; break;
					case Species.Succulent: imgName = "succulent"; break;
					case Species.Orchid: imgName = "dragonOrchid"; break;
					case Species.Dandelion: imgName = "dandelion1"; hasWiltedVariant = false; break;
				}

				if( imgName != null && status == Status.Wilted && hasWiltedVariant )
					imgName += "Wilted";
			}

			return imgName != null ? Path.Combine("Image","garden",imgName) : null;
		}

		public string FlowerDescription
		{
			get{
				return "";
			}
		}

		/// <summary>
		/// Returns null until Load has filled the image fields and after Unload has released them.
		/// </summary>
		public Image CurrentImage
		{
			get{
				switch( status )
				{
					case Status.Seed: return seedImage;
					case Status.Sprout: return sproutImage;
					case Status.Bloom: return bloomImage;
					case Status.Wilted: return wiltedImage;
					case Status.Dead: return deadImage;
					case Status.Unaquired: default: return null;
				}
			}
		}

		public bool IsPlanted
		{
			get{ return status!=Status.Unaquired && isBuried; }
		}

		public bool IsPlanting
		{
			// Planting counts only while planted and pulling up only while not planted, so a
			// leftover timer in the other state is ignored.
			get{ return plantingTimeRemaining > 0 && IsPlanted; }
		}

		public bool IsPullingUp
		{
			get{ return pullupTimeRemaining > 0 && !IsPlanted; }
		}

		public bool IsShaking
		{
			get{ return shakeTimeRemaining > 0; }
		}

		public bool IsDead
		{
			get{ return status == Status.Dead; }
		}

		public bool IsMagicUnlocked
		{
			// Magic is available only while planted and in Bloom or Wilted.
			get{ return IsPlanted && ( status == Status.Bloom || status == Status.Wilted ); }
		}

		public void Load()
		{
			// Images for all five stages are loaded whatever the current status, so a status
			// change from TickDayComplete can switch CurrentImage without further loading.
			string seedNm = GetImageLocation( species, Status.Seed );
			string sproutNm = GetImageLocation( species, Status.Sprout );
			string bloomNm = GetImageLocation( species, Status.Bloom );
			string wiltNm = GetImageLocation( species, Status.Wilted );
			string deadNm = GetImageLocation( species, Status.Dead );

			seedImage = seedNm != null ? ImageDepot.AcquireImage( seedNm ) : null;
			sproutImage = sproutNm != null ? ImageDepot.AcquireImage( sproutNm ) : null;
			bloomImage = bloomNm != null ? ImageDepot.AcquireImage( bloomNm ) : null;
			wiltedImage = wiltNm != null ? ImageDepot.AcquireImage( wiltNm ) : null;
			deadImage = deadNm != null ? ImageDepot.AcquireImage( deadNm ) : null;
		}

		public void Unload()
		{
			// Clears the button icon's image first, then releases each stage in the reverse of
			// Load order. Stages that had no path are skipped.
			inventoryButtonIcon.image = null;

			if( deadImage != null )
				ImageDepot.ReleaseImage( ref deadImage );
			if( wiltedImage != null )
				ImageDepot.ReleaseImage( ref wiltedImage );
			if( bloomImage != null )
				ImageDepot.ReleaseImage( ref bloomImage );
			if( sproutImage != null )
				ImageDepot.ReleaseImage( ref sproutImage );
			if( seedImage != null )
				ImageDepot.ReleaseImage( ref seedImage );
		}

		public bool IsWeed
		{
			get{ return species == Species.Dandelion; }
		}

		public int MaxHealth
		{
			get{ return 3; }
		}

		public string HealthText
		{
			get{
				// Examples: health 3 gives "Strong"; health 2 gives "Wilting" if Wilted, otherwise
				// "Weak"; health 0 or less gives "Dead".
				if( health >= goodHealth )
					return "Strong";
				
				if( health > 0 )
				{
					if( status == GardenFlower.Status.Wilted )
						return "Wilting";
					return "Weak";
				}

				return "Dead";
			}
		}

		public int MaxWater
		{
			get{ return 2; }
		}

		public string WaterText
		{
			get{
				// Water of 3 or more gives "Too Much", 2 gives "Good", 1 gives "Needs More", and 0
				// or less gives "Dry".
				if( water > MaxWater )
					return "Too Much";
				if( water == MaxWater )
					return "Good";
				if( water >= 1 )
					return "Needs More";
				return "Dry";
			}
		}

		public string[] GetPartyNameList()
		{
			if( partyMember == null )
				return new string[0];
			
			// Splits on commas without trimming, so any space after a comma stays in the next
			// name.
			return partyMember.Split(',');
		}

		public string GetReadablePartyNames()
		{
			var names = GetPartyNameList();
			string rdble = "";
			int i = 0;
			// Joins the names in English. For A,B,C the loop adds "A, ", the next step adds "B and
			// ", and the last adds "C", giving "A, B and C". Two names give "A and B", one gives
			// "A", and none gives "".
			for( ; i < names.Length - 2; i++ )
				rdble += names[i] + ", ";
			if( i < names.Length - 1 )
			{
				rdble += names[i] + " and ";
				i++;
			}
			if( i < names.Length )
				rdble += names[i];

			return rdble;
		}

		public void TickDayComplete( out bool died, out bool bloomed, out bool sprouted, out bool needWater )
		{
			died = false;
			bloomed = false;
			sprouted = false;
			needWater = false;

			// Nothing changes for an unplanted flower, not even its water.
			if( IsPlanted )
			{
				if( status == Status.Dead )
				{
					// A dead flower stays dead with zero health.
					health = 0;
				}

				else if( IsWeed || species == Species.Cactus || species == Species.PassionFlower )
				{
					// Weeds, cacti and passion flowers stay at full health whatever their water,
					// but they still grow below and still use water.
					health = MaxHealth;
				}

				else if( status == Status.Seed || status == Status.Sprout )
				{
					if( water > 0 )
					{
						// With any water, a seed or sprout gets health + 1 passed through
						// TheMath.Limit, with goodHealth and MaxHealth (both 3) as the bounds.
						health = health = TheMath.Limit( health + 1, goodHealth, MaxHealth );
					}

					else
					{
						// A dry seed or sprout gets health 2 and a need-water flag. This branch
						// never kills the plant.
						needWater = true;
						health = Math.Max( 0, goodHealth - 1 );
					}
				}

				else
				{
					// Mature flowers lose one health per dry day. Starting from 3: it drops to 2
					// and wilts, then to 1 and stays wilted, then to 0 and dies.
					if( water <= 0 )
					{
						health = Math.Max( health - 1, 0 );
						
						if( health == 0 )
						{
							died = true;
							status = GardenFlower.Status.Dead;
						}
						else if( health < goodHealth && ( status == GardenFlower.Status.Bloom || status == GardenFlower.Status.Wilted ) )
						{
							needWater = true;
							status = GardenFlower.Status.Wilted;
						}
					}
					else if( water == MaxWater )
					{
						// Only exactly MaxWater (2) restores health. A water level of 1, or more
						// than 2, leaves health unchanged.
						health = TheMath.Limit( health + 1, goodHealth, MaxHealth );
					}
				}

				// This runs after every health branch above. A watered seed reaching health 3
				// therefore sprouts on the same day.
				if( health >= goodHealth )
				{
					switch( status )
					{
						case GardenFlower.Status.Seed:
							status = GardenFlower.Status.Sprout;
							sprouted = true;
							break;

						case GardenFlower.Status.Sprout:
							// A Venus Flytrap stays a sprout until story progress reaches
							// KnowFatherseldWasTaken.
							bool keepSpouting = (this.species == GardenFlower.Species.VenusFlytrap && Winkali.progress < Winkali.StoryProgress.KnowFatherseldWasTaken );
							if( keepSpouting )
								break;
							status = GardenFlower.Status.Bloom;
							bloomed = true;
							break;

						case GardenFlower.Status.Wilted:
							// A recovered wilted flower returns to Bloom without raising the
							// bloomed flag.
							status = GardenFlower.Status.Bloom;
							break;
					}
				}

				// One unit of water is used after growth is decided, so today's water still
				// counts. The level never drops below zero.
				water = Math.Max( water - 1, 0 );
			}
		}
	}
}
