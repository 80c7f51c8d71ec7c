/*
 * Defines the chariot's spawn template: it names the animations for both drawing layers, limits
 * spawning to a story range, and builds Chariot things. Init adds one instance to the map's spawn
 * factory, and Spawn initialises a Chariot at a given spawn point and adds it to the world's
 * inanimate list.
 */
using Clunky;
using Locomotion = Clunky.Locomotion;
using ClunkyColor = Clunky.Color;
using System.IO;

namespace TheGame
{
	/// <summary>
	/// Two-layer cart drawn around its seated riders; only the FL art exists and FR is its mirror.
	/// </summary>
	public class ChariotTemplate : SpawnTemplate
	{
		public static Locomotion.DirectionalAnim[] layer0PartialSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(
				Path.Combine("chariot", "layer0FLAnim"), Locomotion.AnimDirection.FrontLeft,
			false, false),
			new Locomotion.DirectionalAnim(
				Path.Combine("chariot", "layer0FLAnim"), Locomotion.AnimDirection.FrontRight,
			true, false)
		};

		/// <summary>
		/// Same layout as layer0PartialSet, but pointing at the second layer's art.
		/// </summary>
		public static Locomotion.DirectionalAnim[] layer1PartialSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(
				Path.Combine("chariot", "layer1FLAnim"), Locomotion.AnimDirection.FrontLeft,
			false, false),
			new Locomotion.DirectionalAnim(
				Path.Combine("chariot", "layer1FLAnim"), Locomotion.AnimDirection.FrontRight,
			true, false)
		};

		public override bool ShouldSpawn
		{
			get
			{
				// Spawns only between tutorial18 (included) and chapter12 (excluded).
				return (Winkali.progress >= Winkali.StoryProgress.tutorial18 && Winkali.progress < Winkali.StoryProgress.chapter12);
			}
		}

		public ChariotTemplate()
		{
			templateID = "Chariot";
			name = templateID;

			// Both layers are registered, so the animation assets for both come with the template.
			AddDirectionalAnimationAssetRequirements(layer0PartialSet);
			AddDirectionalAnimationAssetRequirements(layer1PartialSet);
		}

		public static void Init()
		{
			Map.spawnFactory.AddTemplate(new ChariotTemplate());
		}

		public override Thing Spawn(SpawnPoint spawnPoint)
		{
			// The chariot is set up at the spawn point before it joins the world's inanimate list,
			// and is then returned to the caller.
			Chariot cTemp = new Chariot(this);
			cTemp.OnSpawn(spawnPoint);
			World.EveryInanimateThing.Add(cTemp);
			return cTemp;
		}
	}
}
