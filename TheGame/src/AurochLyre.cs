/*
 * Puts an object in the world that starts the lyre minigame when the player uses it. The
 * template's Spawn creates it. OnSpawn registers it as a player interaction target and looks up
 * its "lyre" model placement, which is used for mouse hit tests. OnDespawn removes the
 * registration. Interacting ends the player's current interaction and then starts LyreGameState.
 */
using System.Collections.Generic;
using System.Linq;
using Clunky;

namespace TheGame
{
	public class AurochLyre : Thing
	{
		public static AurochLyre TheLyre
		{
			get
			{
				// Returns the first lyre among the world's inanimate things, or null when none has
				// been spawned.
				return (AurochLyre)World.EveryInanimateThing.FirstOrDefault(thing => thing is AurochLyre);
			}
		}

		private Model.Placement placement;

		public AurochLyre(AurochLyreTemplate template)
		{
			this.spawnTemplate = template;
			this.name = template.name;
		}

		public override void OnSpawn(SpawnPoint spawnPoint)
		{
			base.OnSpawn(spawnPoint);
			Player.interacties.Add(this);
			this.placement = Map.GetModelPlacement(null, "lyre");
		}

		public override void OnDespawn()
		{
			Player.interacties.Remove(this);
			base.OnDespawn();
		}

		public override void TryInteract(Player player)
		{
			base.TryInteract(player);
			player.EndInteract();
			LyreGameState.Start();
		}

		public override bool TryBreakInteract(Player player)
		{
			return false;
		}

		public override bool TestMouseOver()
		{
			return Intersect.PointRectangle(Mouse.pos, placement.GetScreenBounds(Vector3.Zero));
		}

		public static IEnumerable<int> InteractScript(Player player)
		{
			Script.SetupScene();
			Script.FrameScene(player);
			while (!Dialog.IsFrameSceneComplete())
			{
				yield return 0;
			}
			Script.CleanupScene();

			player.EndInteract();
			LyreGameState.Start();
		}
	}
}
