/*
 * A spawn template for the single local player. Each spawn replaces whatever sits in couch slot 0
 * with a fresh Player and can redirect it to a pending named point.
 */
namespace Clunky
{
	public class SinglePlayerTemplate : SpawnTemplate
	{
		public RefPointName pendingSpawnPoint = null;

		public SinglePlayerTemplate(string id)
		{
			name = id;
			templateID = id;
		}

		/// <summary>
		/// Hook for subclasses, called after the new player is placed in the couch but before
		/// OnSpawn.
		/// </summary>
		public virtual void SetupForSpawn(Player player, SpawnPoint spawnPoint) { }

		public override Thing Spawn(SpawnPoint spawnPoint)
		{
			Player player = Player.theCouch[0];

			if (player != null)
			{
				player.OnDespawn();
				Player.theCouch[0] = null;
				player = null;
			}

			player = new Player();
			player.name = name;
			Player.theCouch[0] = player;

			SetupForSpawn(player, spawnPoint);
			player.OnSpawn(spawnPoint);

			if (pendingSpawnPoint != null)
			{
				RefPoint destRefPoint = pendingSpawnPoint.Resolve();
				if (destRefPoint != null)
					player.TeleportToRefPoint(destRefPoint);
				// Kept on the player, so the map's start script can tell he came through a door.
				player.pendingInteractionLocation = pendingSpawnPoint;

				// Cleared so that the redirect applies to one spawn only.
				pendingSpawnPoint = null;
			}

			return player;
		}
	}
}
