/*
 * Defines a spawnable chair and the template that creates it. Init registers one template with the
 * map's spawn factory. The template's Spawn builds a GarysChair, runs its OnSpawn and adds it to
 * World.EveryInanimateThing, which is the list TheChair searches later. Interacting with the chair
 * passes the player straight on to GarysDesktop's script. SitFaceFront and SitFaceBack seat the
 * player and lock movement, while Stand undoes this and moves the player to ExitPoint. The
 * isPlayerSitting flag is shared state that the sit methods set and that Stand and OnDespawn
 * clear.
 */
using Clunky;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace TheGame
{
	public class GarysChairTemplate : SpawnTemplate
	{
		/// <summary>
		/// The back-facing entry is what the chair shows at spawn and after Stand; the front-facing
		/// one is played, looping, only by SitFaceFront.
		/// </summary>
		public static Locomotion.DirectionalAnim[] emptyChairSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(Path.Combine("chair", "chairFAnim"), Locomotion.AnimDirection.Front),
			new Locomotion.DirectionalAnim(Path.Combine("chair", "chairBAnim"), Locomotion.AnimDirection.Back),
		};
		/// <summary>
		/// Has only a back-facing entry; SitFaceBack plays it on the chair itself rather than on
		/// the player, so the chair's animation carries the seated pose.
		/// </summary>
		public static Locomotion.DirectionalAnim[] bravelixSitSet = new Locomotion.DirectionalAnim[]
		{
			new Locomotion.DirectionalAnim(Path.Combine("bravelix", "computerSitBAnim"), Locomotion.AnimDirection.Back),
		};

		public override void AcquireAssets()
		{
			base.AcquireAssets();
			Acquire(ref sitSound, "computerSit1");
			Acquire(ref standSound, "computerStandUp1");
		}

		public override void ReleaseAssets()
		{
			// Releases in the reverse order of AcquireAssets, before the base releases its own
			// assets.
			Release(ref standSound);
			Release(ref sitSound);
			base.ReleaseAssets();
		}

		public GarysChairTemplate()
		{
			this.templateID = "GarysChair";
			this.name = "Use computer";
			// Both sets are registered as asset requirements because the chair plays entries from
			// each of them.
			AddDirectionalAnimationAssetRequirements(emptyChairSet);
			AddDirectionalAnimationAssetRequirements(bravelixSitSet);
		}

		public static void Init()
		{
			GarysChairTemplate template = new GarysChairTemplate();
			Map.spawnFactory.AddTemplate(template);
		}

		public override Thing Spawn(SpawnPoint spawnPoint)
		{
			GarysChair thing = new GarysChair(this);
			thing.OnSpawn(spawnPoint);
			// Adding the chair here is what lets TheChair find this instance.
			World.EveryInanimateThing.Add(thing);
			return thing;
		}

		public static SoundEffectContent sitSound = null;
		public static SoundEffectContent standSound = null;
	}

	public class GarysChair : Thing
	{
		public GarysChair(GarysChairTemplate template)
		{
			this.spawnTemplate = template;
			this.name = template.name;
			myBouncy = new ABouncy();
			myBouncy.radius = 0.5f;
			myBouncy.bounciness = 0f;
			myWiggly = new AnimPlayer();
			toWigglyOrigin = Vector3.Zero;
			wigglyScale = 0.5f;
		}

		public override void OnSpawn(SpawnPoint spawnPoint)
		{
			base.OnSpawn(spawnPoint);
			// Joining Player.interacties makes the chair an interaction candidate; OnDespawn
			// removes it again.
			Player.interacties.Add(this);
			this.PlayAnimation(Locomotion.GetDirectionalAnim(GarysChairTemplate.emptyChairSet, Locomotion.AnimDirection.Back).anim, LoopMode.NoLoop);
		}

		public override void OnDespawn()
		{
			isPlayerSitting = false;
			Player.interacties.Remove(this);
			base.OnDespawn();
		}

		public override bool TestMouseOver()
		{
			// Always false, so hovering the mouse never selects the chair.
			return false;
		}

		public override void TryInteract(Player player)
		{
			base.TryInteract(player);
			// The player's interaction with the chair is ended first; only if a desktop exists is
			// interaction moved to it and its script started, otherwise the call does nothing
			// further.
			player.EndInteract();
			GarysDesktop desktop = GarysDesktop.TheDesktop;
			if (desktop != null)
			{
				player.SetInteractingWith(desktop);
				Script.StartScript(desktop.InteractScript(player));
			}
		}

		public bool IsPlayerSitting
		{
			get
			{
				return isPlayerSitting;
			}
		}

		public override bool TryBreakInteract(Player player)
		{
			base.TryBreakInteract(player);
			// Always refuses the break, though the base method still runs.
			return false;
		}

		public static GarysChair TheChair
		{
			get
			{
				// Gives the first chair in the list, or null when none is spawned.
				return (GarysChair)World.EveryInanimateThing.FirstOrDefault(thing => thing is GarysChair);
			}
		}

		public void SitFaceFront()
		{
			Player player = Player.ThePlayer;
			if (player == null)
			{
				return;
			}
			player.CutToFadeValue(1f);
			player.SetInteractingWith(this);
			Script.LockPlayerMovement();
			this.PlayAnimation(Locomotion.GetDirectionalAnim(GarysChairTemplate.emptyChairSet, Locomotion.AnimDirection.Front).anim, LoopMode.Loop);
			player.PlayAnimation(Locomotion.GetDirectionalAnim(BravelixTemplate.sitAnims, Locomotion.AnimDirection.Front).anim, LoopMode.Loop);
			player.MapLayer = MapLayer;
			player.Position = Position;
			player.FaceDirection = new Vector2(0f, 1f);
			// Offsetting by 0.001 keeps the player's draw plane from coinciding with the chair's.
			player.SetCustomDrawPlane(GetDrawPlaneY() + 0.001f);
			player.isSitting = true;
			isPlayerSitting = true;
		}

		public void SitFaceBack()
		{
			Player player = Player.ThePlayer;
			if (player == null)
			{
				return;
			}
			// Unlike SitFaceFront, this cuts the player's fade value to 0, plays no player
			// animation and sets no custom draw plane.
			player.CutToFadeValue(0f);
			player.SetInteractingWith(this);
			Script.LockPlayerMovement();
			this.PlayAnimation(Locomotion.GetDirectionalAnim(GarysChairTemplate.bravelixSitSet, Locomotion.AnimDirection.Back).anim, LoopMode.Loop);
			player.MapLayer = MapLayer;
			player.Position = Position;
			player.FaceDirection = new Vector2(0f, 1f);
			player.isSitting = true;
			isPlayerSitting = true;
		}

		public void Stand()
		{
			// The sound plays only if someone was seated; calling Stand on an empty chair still
			// resets the animation and unlocks movement.
			if (isPlayerSitting)
			{
				Sound.Play(GarysChairTemplate.standSound);
			}
			this.PlayAnimation(Locomotion.GetDirectionalAnim(GarysChairTemplate.emptyChairSet, Locomotion.AnimDirection.Back).anim, LoopMode.NoLoop);
			Script.UnlockPlayerMovement();
			Player player = Player.ThePlayer;
			if (player != null)
			{
				player.isSitting = false;
				player.Position = ExitPoint;
				player.FaceDirection = new Vector2(0f, 1f);
				player.StopContextualAnimation();
				player.CutToFadeValue(1f);
				player.ClearCustomDrawPlane();
				player.EndInteract();
			}
			isPlayerSitting = false;
		}

		public Vector3 ExitPoint
		{
			get
			{
				// For a chair at (3, 2, 0) the exit point is (2.5, 2.5, 0).
				return Position + new Vector3(-0.5f, 0.5f, 0f);
			}
		}

		private bool isPlayerSitting = false;
	}
}
