/*
 * Registers the lyre spawn template and loads the note sound that lyres share. Spawn builds each
 * lyre, runs its OnSpawn, and then adds it to the world's inanimate things.
 */
using Clunky;

namespace TheGame
{
	public class AurochLyreTemplate : SpawnTemplate
	{
		public static SoundEffectContent noteSound;

		public AurochLyreTemplate()
		{
			templateID = "AurochLyre";
			name = "Play";
		}

		public static void Init()
		{
			AurochLyreTemplate temp = new AurochLyreTemplate();
			Map.spawnFactory.AddTemplate(temp);
		}

		public override void AcquireAssets()
		{
			base.AcquireAssets();
			base.Acquire(ref noteSound, "harpC3");
		}

		public override void ReleaseAssets()
		{
			base.Release(ref noteSound);
			base.ReleaseAssets();
		}

		public override Thing Spawn(SpawnPoint spawnPoint)
		{
			AurochLyre cTemp = new AurochLyre(this);
			cTemp.OnSpawn(spawnPoint);
			World.EveryInanimateThing.Add(cTemp);
			return cTemp;
		}
	}
}
