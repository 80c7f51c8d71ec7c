/*
 * Defines the template for palace guard NPCs. It supplies the standing and fallen directional
 * animation sets, and on spawn it turns off directional animation, colors the Dude gray and gives
 * it a Talk handler. Talking to a guard ends the interaction and starts one of three
 * ThePalaceLevel conversations chosen by the Dude's templateID.
 */
using System.IO;

using Color = Clunky.Color;
using RenderTarget2D = Clunky.RenderTarget2D;
using Image = Clunky.Image;
using Animation = Clunky.Animation;
using Texture2D = Clunky.Texture2D;
using Sound = Clunky.Sound;
using SpriteFont = Clunky.SpriteFont;
using SpriteBatch = Clunky.SpriteBatch;
using Map = Clunky.Map;
using Script = Clunky.Script;
using Song = Clunky.Song;

using Keyboard = Clunky.Keyboard;
using Mouse = Clunky.Mouse;

using TheMath = Clunky.TheMath;
using TheGraphics = Clunky.TheGraphics;
using Intersect = Clunky.Intersect;

using IntVector2 = Clunky.IntVector2;
using IntRectangle = Clunky.IntRectangle;

using Vector2 = Clunky.Vector2;
using Vector3 = Clunky.Vector3;
using FloatRectangle = Clunky.FloatRectangle;

using IGameState = Clunky.IGameState;
using AnimDepot = Clunky.AnimDepot;
using Background = Clunky.Background;
using Thing = Clunky.Thing;
using Dude = Clunky.Dude;

using NPDudeTemplate = Clunky.NonPlayerDudeTemplate;

namespace TheGame
{
	public class PalaceGuardTemplate : NPDudeTemplate
	{
		public class Talk : Clunky.Talky
		{
			public override void OnInteract(Clunky.Player player)
			{
				// The interaction ends first, then templateID picks the script; a null ID, or any
				// ID other than the three guard IDs, starts no script.
				this.dude.EndInteract();
				string templateID = this.dude.templateID;
				if (templateID != null)
				{
					if (templateID == "Palace Guard 1")
					{
						Script.StartScript(ThePalaceLevel.GuardConvo1(player, this.dude));
						return;
					}
					if (templateID == "Palace Guard 2")
					{
						Script.StartScript(ThePalaceLevel.GuardConvo2(player, this.dude));
						return;
					}
					if (templateID != "Palace Guard 3")
					{
						return;
					}
					Script.StartScript(ThePalaceLevel.GuardConvo3(player, this.dude));
				}
			}
		}

		/// <summary>
		/// Every guard gets the display name "Palace Guard" whatever name is passed in; fallenSet
		/// is added as an asset requirement on top of standSet.
		/// </summary>
		public PalaceGuardTemplate(string name) : base(name, null, PalaceGuardTemplate.standSet, null)
		{
			this.name = "Palace Guard";
			base.AddDirectionalAnimationAssetRequirements(PalaceGuardTemplate.fallenSet);
		}

		public override void SetupForSpawn(Dude dude)
		{
			base.SetupForSpawn(dude);
			dude.isAnimDirectional = false;
			dude.color = Color.Gray;
			dude.myTalky = new PalaceGuardTemplate.Talk();
		}

		/// <summary>
		/// The same back-left image serves both the Back and BackRight entries, which differ only
		/// in the first boolean.
		/// </summary>
		public static Clunky.Locomotion.DirectionalAnim[] standSet = new Clunky.Locomotion.DirectionalAnim[]
		{
			new Clunky.Locomotion.DirectionalAnim(Path.Combine("palaceGuard", "standBLAnim"), Clunky.Locomotion.AnimDirection.Back, false, false),
			new Clunky.Locomotion.DirectionalAnim(Path.Combine("palaceGuard", "standBLAnim"), Clunky.Locomotion.AnimDirection.BackRight, true, false),
			new Clunky.Locomotion.DirectionalAnim(Path.Combine("palaceGuard", "standFRAnim"), Clunky.Locomotion.AnimDirection.Right, true, false)
		};
		public static Clunky.Locomotion.DirectionalAnim[] fallenSet = new Clunky.Locomotion.DirectionalAnim[]
		{
			new Clunky.Locomotion.DirectionalAnim(Path.Combine("palaceGuard", "fallenAnim"), Clunky.Locomotion.AnimDirection.BackRight, false, false),
			new Clunky.Locomotion.DirectionalAnim(Path.Combine("palaceGuard", "fallenAnim"), Clunky.Locomotion.AnimDirection.Back, true, false)
		};
	}
}
