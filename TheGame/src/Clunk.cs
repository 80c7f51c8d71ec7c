/*
 * Runs a timed full-screen pulse and turns garden flowers into save records and back. StartPulse
 * arms the pulse and plays the first tone. Update is called each frame: it fades pulseAmount over
 * secondsPerPulse and, while the pulse is armed, restarts it with the next color and pitch; from
 * that amount it tints the screen, shakes the camera and shatters the player. StopPulse only
 * disarms, so the current pulse fades out until Update calls StopPulseImmediately.
 * FlowerSaverLoader moves one FlowerSaveInfo through its child field loaders, and its static
 * methods build records from the garden and apply loaded ones back.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Clunky;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Vector2 = Clunky.Vector2;
using Vector3 = Clunky.Vector3;
using Game = Clunky.Game;
using SoundEffectInstance = Clunky.SoundEffectInstance;

namespace TheGame
{
	/// <summary>
	/// All state is static, so the whole game shares one pulse; pulseAmount runs from 1 down to 0
	/// during each pulse and drives every visual effect.
	/// </summary>
	public class FullScreenEffects
	{
		/// <summary>
		/// Armed flag; pulseAmount can stay above zero after this is cleared, which gives the
		/// fade-out tail.
		/// </summary>
		private static bool enablePulse = false;
		private static float pulseAmount = 0;
		/// <summary>
		/// Update subtracts FrameDeltaTime / 6 each frame, so at 60 frames per second pulseAmount
		/// drops by about 0.0028 per frame.
		/// </summary>
		private static float secondsPerPulse = 6.0f;
		private static int pulseIndex = 0;
		public static bool enableShatterPlayerOnPulse = true;
		private static readonly Vector3[] pulseColors = new Vector3[] { Vector3.UnitX, Vector3.UnitX + Vector3.UnitY, Vector3.UnitY, Vector3.UnitY + Vector3.UnitZ, Vector3.UnitZ, Vector3.UnitX + Vector3.UnitZ };

		/// <summary>
		/// Handed by ref to ComputeNextPitch, so each tone carries on from the previous one;
		/// StopPulseImmediately does not reset these.
		/// </summary>
		private static int pitchIndex = 0;
		private static int pitchDirection = 1;
		private static int pitchOffset = 0;

		public static SoundEffectContent shatterSound = null;
		public static SoundEffectInstance shatterSoundInst = null;
		
		public static void StartPulse()
		{
			if (!enablePulse)
			{
				enablePulse = true;

				pulseAmount = 1;

				if (shatterSound == null)
				{
					shatterSound = SoundEffectDepot.AcquireSound("beacon1");
				}
				float pitch = AmbientSound.ComputeNextPitch(AmbientPlayer.majorNotes, ref pitchIndex, ref pitchDirection, ref pitchOffset);
				// A stopped instance is re-pitched and replayed in place; if there is none, or the
				// last tone is still playing, it is released and a new instance is started.
				if (shatterSoundInst != null && shatterSoundInst.State == SoundState.Stopped)
				{
					shatterSoundInst.Pitch = pitch;
					shatterSoundInst.Play();
				}
				else
				{
					Sound.StopAndRelease(ref shatterSoundInst);
					shatterSoundInst = Sound.PlayAndKeepInstance(shatterSound, 1.0f, pitch);
				}
			}
		}
		/// <summary>
		/// Leaves pulseAmount alone, so Update keeps fading the current pulse and calls
		/// StopPulseImmediately when it reaches zero.
		/// </summary>
		public static void StopPulse()
		{
			Sound.StopAndRelease(ref shatterSoundInst);
			if (shatterSound != null)
			{
				SoundEffectDepot.ReleaseSound(ref shatterSound);
			}
			enablePulse = false;
		}

		/// <summary>
		/// Update also reaches this at the end of a fade-out, so this is where every render side
		/// effect of the pulse is undone.
		/// </summary>
		public static void StopPulseImmediately()
		{
			if (shatterSoundInst != null)
			{
				shatterSoundInst.Stop();
				Sound.StopAndRelease(ref shatterSoundInst);
			}
			if (shatterSound != null)
			{
				SoundEffectDepot.ReleaseSound(ref shatterSound);
			}

			enablePulse = false;
			pulseIndex = 0;
			pulseAmount = 0;
			IsoRender.globalColorScale = CurrentMapColorScale;
			IsoRender.cameraOffset.corner0.X = 0;
			IsoRender.cameraOffset.corner0.Y = 0;
			IsoRender.cameraOffset.corner1.X = 0;
			IsoRender.cameraOffset.corner1.Y = 0;
			
			Player player = Player.ThePlayer;
			if (player != null)
			{
				player.isShattered = false;
			}
			IsoRender.shatterEverything = false;

		}
		
		public static void Update()
		{
			// The pause check freezes a pulse partway through instead of ending it.
			if (enablePulse || pulseAmount > 0)
			{
				if (!World.IsPaused)
				{
					bool stopped = false;

					// Clamping at zero makes the check below fire once per pulse, even when a long
					// frame overshoots.
					pulseAmount = Math.Max(0.0f, pulseAmount - (Game.FrameDeltaTime / secondsPerPulse));
					if (pulseAmount <= 0)
					{
						if (enablePulse)
						{
							pulseIndex = (pulseIndex + 1) % pulseColors.Length;
							pulseAmount = 1;

							float pitch = AmbientSound.ComputeNextPitch(AmbientPlayer.majorNotes, ref pitchIndex, ref pitchDirection, ref pitchOffset);
							if (shatterSoundInst != null && shatterSoundInst.State == SoundState.Stopped)
							{
								shatterSoundInst.Pitch = pitch;
								shatterSoundInst.Play();
							}
							else
							{
								Sound.StopAndRelease(ref shatterSoundInst);
								shatterSoundInst = Sound.PlayAndKeepInstance(shatterSound, 1.0f, pitch);
							}
						}
						else
						{
							// The fade-out has finished, so the visual update below is skipped to
							// keep the values that were just reset.
							StopPulseImmediately();

							stopped = true;
						}
					}

					Player player = Player.ThePlayer;
					if (player != null && player.IsSpawned)
					{
						// The player shatters for the first third of each pulse: (1 - 0.66) × 6 s
						// ≈ 2.04 seconds.
						player.isShattered = enableShatterPlayerOnPulse && pulseAmount > 0.66f;
					}

					if (!stopped)
					{
						// Cubing makes the tint and shake fall off quickly; at pulseAmount 0.5 the
						// factor is 0.125.
						float middleFactor = pulseAmount * pulseAmount * pulseAmount;
						IsoRender.globalColorScale = Vector3.Lerp(CurrentMapColorScale, pulseColors[pulseIndex], middleFactor);
						
						double time = Game.CurrentTime;
						// Different rates on X and Y make the offset trace a wobbling figure
						// instead of a circle; the two corners get opposite vectors.
						double timeScale0 = time * 60.0d;

						double timeScale1 = time * 70.0d;

						float xAmp = TheMath.Lerp(1, 10, middleFactor);
						Vector2 direction = new Vector2(xAmp * (float)Math.Cos(timeScale0), xAmp * (float)Math.Sin(timeScale1));
						IsoRender.cameraOffset.corner0 = -direction;
						IsoRender.cameraOffset.corner1 = direction;
					}
				}
			}
		}

		/// <summary>
		/// The tint the pulse fades back to: the night color scale on a real-life map at real-life
		/// night, otherwise Vector3.One.
		/// </summary>
		public static Vector3 CurrentMapColorScale
		{
			get
			{
				if (Map.theMap != null)
				{
					if (Bravelix.IsMapRealLife(Map.theMap.fileLocation) && TheGaryverse.IsNightInRealLife())
					{
						return TheGaryverse.nightColorScale;
					}
				}
				return Vector3.One;

			}
		}

	}

	public class FlowerSaveInfo
	{
		public GardenFlower.Species species;
		public GardenFlower.Status status;
		public int health;
		public int water;
		public bool isBuried;
		public IntVector2 coords = IntVector2.Zero;
		
	}

	public class FlowerSaverLoader : DataSaverLoader<FlowerSaveInfo>
	{
		EnumSaverLoader<GardenFlower.Species> speciesSL = new EnumSaverLoader<GardenFlower.Species>("spec");
		EnumSaverLoader<GardenFlower.Status> statusSL = new EnumSaverLoader<GardenFlower.Status>("stat");

		DataAsStringSaverLoader<IntVector2> posSL = new DataAsStringSaverLoader<IntVector2>("p", IntVector2.TryParse);
		IntSaverLoader healthSL = new IntSaverLoader("hp");
		IntSaverLoader waterSL = new IntSaverLoader("wp");
		
		BoolSaverLoader buriedSL = new BoolSaverLoader("buried");

		public FlowerSaverLoader() : base("flower")
		{
			children.Add(speciesSL);
			children.Add(statusSL);
			children.Add(healthSL);
			children.Add(waterSL);
			children.Add(posSL);
			children.Add(buriedSL);

		}

		/// <summary>
		/// Every field copied here has a matching read-back in Assemble, so adding a field means
		/// touching both methods and the constructor.
		/// </summary>
		protected override void Disassemble()
		{
			speciesSL.data = data.species;
			statusSL.data = data.status;
			healthSL.data = data.health;
			waterSL.data = data.water;
			posSL.data = data.coords;
			buriedSL.data = data.isBuried;

		}

		protected override string Assemble()
		{
			data = new FlowerSaveInfo();
			data.species = speciesSL.data;
			data.status = statusSL.data;
			data.health = healthSL.data;
			data.water = waterSL.data;
			data.coords = posSL.data;
			data.isBuried = buriedSL.data;
			
			return null;
		}

		/// <summary>
		/// Clears the garden, then applies each record to the flower of its species. Returns null
		/// if every record fits, otherwise a message about the first placement problem only.
		/// </summary>
		public static string ApplyLoadedFlowerSaveInfo(List<FlowerSaveInfo> infos)
		{
			TheGarden.RemoveAll();

			string infoFindingErrorMessage = null;
			if (infos != null)
			{
                IntRectangle bounds = TheGarden.GetHexMapBounds();
				int width = bounds.Width;
				int height = bounds.Height;
				// Marks cells that are already taken, so when two planted flowers share a cell,
				// the earlier one in the list keeps it.
				bool[,] filledBounds = new bool[width, height];
				foreach (FlowerSaveInfo info in infos)
				{
					// A record whose species has no flower is skipped without a message.
					GardenFlower flower = TheGarden.GetFlower(info.species);
					if (flower != null)
					{
						flower.status = info.status;
						// Saved values are clamped; for example, health 150 with MaxHealth 100
						// loads as 100.
						flower.health = TheMath.Limit(info.health, 0, flower.MaxHealth);
						flower.water = TheMath.Limit(info.water, 0, flower.MaxWater);
						flower.isBuried = info.isBuried;

						if (flower.status == GardenFlower.Status.Unaquired || flower.status == GardenFlower.Status.Dead)
						{
							flower.health = 0;
						}
						if (flower.IsPlanted)
						{
							// Checked against 0..width-1 and 0..height-1; on a map 5 cells wide, X
							// = 5 is rejected.
							if (info.coords.X >= 0 && info.coords.X < width && info.coords.Y >= 0 && info.coords.Y < height)
							{
								if (!filledBounds[info.coords.X, info.coords.Y])
								{
									flower.position = Hexy.HexMapCoordsToHexCenter(info.coords);
									filledBounds[info.coords.X, info.coords.Y] = true;
								}
								else
								{
									// A flower that loses its cell is moved to the zero position
									// and unburied, not dropped.
									flower.position = IntVector2.Zero;
									flower.isBuried = false;

									if (infoFindingErrorMessage == null)
									{
										infoFindingErrorMessage = "Save file contains flower " + flower.species + " at same position as another flower.";
									}
								}
							}
							else
							{
								flower.position = IntVector2.Zero;
								flower.isBuried = false;

								if (infoFindingErrorMessage == null)
								{
									infoFindingErrorMessage = "Save file contains flower " + flower.species + " out of bounds at " + info.coords.ToString();
								}
							}
						}
					}
				}
			}

			return infoFindingErrorMessage;
		}

		/// <summary>
		/// Converts each flower's world position to hex map coordinates within the world bounds.
		/// </summary>
		public static List<FlowerSaveInfo> GetFlowerSaveInfoForSave()
		{
			IntRectangle bounds = TheGarden.GetHexMapWorldBounds();

			List<FlowerSaveInfo> infos = new List<FlowerSaveInfo>();
			foreach (GardenFlower flower in TheGarden.allFlowers)
			{
                // Relies on the enum order: only statuses after Unaquired are written out.
                if (flower.status > GardenFlower.Status.Unaquired)
				{
					FlowerSaveInfo info = new FlowerSaveInfo();
					info.species = flower.species;
					info.status = flower.status;
					info.health = flower.health;
					info.water = flower.water;
					info.isBuried = flower.isBuried;
                    info.coords = Hexy.GetHexMapCoords(flower.position, bounds);

					infos.Add(info);
				}
			}

			return infos;
		}

	}

}
