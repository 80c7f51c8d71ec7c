/*
 * Shows one pocket item image on top of other states. The image grows from a start rectangle to
 * its default bounds over revealTime while a dark overlay fades in. A click after the reveal swaps
 * to an optional alternate image, once; the next click calls Hide, which shrinks the image toward
 * the matching pocket element and fades the overlay before the state stops. All access goes
 * through the static inst, so Init must run before Show or IsShowing is used. OnStart and OnStop
 * pair up the GUI adoption, the mouse control and the image release.
 */
using System.Linq;
using Clunky;

namespace TheGame
{

public class ShowPocketItemState : IGameState
{
	public static ShowPocketItemState inst = null;

	public GUIImage itemImage;
	public Image altImage;
	private double showItemTime;
	private double hideItemTime;
	private bool isClosing;
	private bool hasFlippedToAlt;
	/// <summary>
	/// Both rectangles are kept in screen coordinates and converted into the image's parent space
	/// on every Update.
	/// </summary>
	private FloatRectangle revealStartBounds;
	private FloatRectangle hideEndBounds;
	private int worldPauseTicket = -1;
	private int mouseControlTicket = -1;
	private readonly FloatRectangle defaultItemBounds = new FloatRectangle(0.1f, 0.1f, 0.8f, 0.8f);
	/// <summary>
	/// One duration serves for the open animation, the close animation, the overlay fades and the
	/// delay before a click counts.
	/// </summary>
	private static readonly float revealTime = 0.33f;

	public ShowPocketItemState()
	{
		itemImage = new GUIImage();
		itemImage.LocalBounds = defaultItemBounds;
		itemImage.resizeToFit = true;
		itemImage.maintainAspectRatio = true;
		itemImage.centerX = true;
		itemImage.centerY = true;
		itemImage.doNotExceedFullScale = true;
	}

	public static void Init()
	{
		inst = new ShowPocketItemState();
	}

	/// <summary>
	/// A null image returns before any state changes, so nothing is shown.
	/// </summary>
	public static void Show(Image img, FloatRectangle startBounds, Image altImg = null)
	{
		if(img == null)
			return;
			
		ImageDepot.SetImageRef(ref inst.itemImage.image, img);
		ImageDepot.SetImageRef(ref inst.altImage, altImg);
		inst.revealStartBounds = startBounds;
		inst.showItemTime = Game.CurrentTime;
		Game.StartState(inst);
	}

	/// <summary>
	/// Starts the reveal from the viewport center when no start rectangle is given.
	/// </summary>
	public static void Show(Image img, Image altImg = null)
	{
		Vector2 center = TheGraphics.ViewportBounds.Center.ToVector2();
		Show(img, new FloatRectangle(center - new Vector2(-1f, -1f), center + new Vector2(1f, 1f)),
			altImg);
	}

	public void Hide()
	{
		if(itemImage.image != null)
		{
			// The isClosing guard keeps repeated Hide calls from restarting the close animation or
			// replaying its sound.
			if(!isClosing)
			{
				// The match also checks altImage, because after a flip the item's first image is
				// held there.
				GUIElement pocketElement = GarysPockets.guiList.Babies.FirstOrDefault(
					(GUIElement bab) => (bab is GUIImage img && img.image != null &&
						(img.image == itemImage.image || img.image == altImage))
					);
				if(pocketElement != null)
				{
					hideEndBounds = pocketElement.ComputeBounds();
				}
				else
				{
					Vector2 center = TheGraphics.ViewportBounds.Center.ToVector2();
					hideEndBounds.corner0 = center - new Vector2(-1f, -1f);
					hideEndBounds.corner1 = center + new Vector2(1f, 1f);
				}
				hideItemTime = Game.CurrentTime;
				isClosing = true;
				Sound.Play(GarysPockets.revealSound, 1f, -0.5f, 0f);
			}
		}
		else
			Game.StopState(this);
	}

	/// <summary>
	/// Compares only the image currently on display: after a flip, passing the first image returns
	/// false.
	/// </summary>
	public static bool IsShowing(Image img)
	{
		return img != null && inst.itemImage.image == img && inst.IsOnStack;
	}

	public override bool ShouldAllowDrawBeneath {get {return true;}}
	public override bool ShouldAllowUpdateBeneath {get {return true;}}

	public override void OnStart()
	{
		base.OnStart();

		GUI.root.Adopt(this.itemImage);
		Mouse.AcquireControl(ref mouseControlTicket);

		isClosing = false;
		hasFlippedToAlt = false;
		Sound.Play(GarysPockets.revealSound, 1f, 0f, 0f);
	}
	
	public override void OnStop()
	{
		// Undoes what OnStart set up and releases both images, so a later Show starts without
		// them.
		GUI.root.Disown(this.itemImage);

		if(itemImage.image != null)
			ImageDepot.ReleaseImage(ref itemImage.image);
		if(altImage != null)
			ImageDepot.ReleaseImage(ref altImage);

		Mouse.ReleaseControl(ref mouseControlTicket);
	}

	public override void Update()
	{
		base.Update();
		double time = Game.CurrentTime;

		//Flip to the other image, or close the window, on lmb press:
		if(time > showItemTime + revealTime && !isClosing && Mouse.LBP() && Game.HasFocus &&
			Intersect.PointRectangle(Mouse.Position, TheGraphics.ViewportBounds) &&
			Mouse.HasControl(mouseControlTicket) && IsTopState &&
			!GUI.root.IsMouseOverDescendant)
		{
			if(altImage != null && !hasFlippedToAlt) //This can only be done once.
			{
				//Swap images.
				Image img = altImage;
				altImage = itemImage.image;
				itemImage.image = img;
				hasFlippedToAlt = true;
				Sound.Play(GarysPockets.revealSound, 1f, 0f, 0f);
			}
			else
			{
				// With no alternate image, or once the single flip has been used, a click closes
				// the view instead.
				Hide();
			}
		}

		//Adjust bounds with animation for open and close:
		FloatRectangle currBounds = defaultItemBounds;
		// Mama is null until the image is adopted; until then the default bounds are used
		// unchanged.
		if(itemImage.Mama != null)
		{
			//Read "start" bounds in from screen coords:
			float frac = TheMath.Limit((float)(time - showItemTime) / revealTime, 0f, 1f);
			// frac runs from 0 to 1 over revealTime. For example, 0.165 s after Show it is 0.5,
			// halfway from the start rectangle to the default bounds.
			FloatRectangle parentSpaceStartBounds = new FloatRectangle(
				itemImage.Mama.ScreenToLocal(revealStartBounds.corner0),
				itemImage.Mama.ScreenToLocal(revealStartBounds.corner1));
			//Convert start and end bounds to parent space to lerp:
			currBounds.corner0 = Vector2.Lerp(parentSpaceStartBounds.corner0,
				defaultItemBounds.corner0, frac);
			currBounds.corner1 = Vector2.Lerp(parentSpaceStartBounds.corner1,
				defaultItemBounds.corner1, frac);
		}

		//Override with close animation if it's going on:
		if(isClosing)
		{
			float t = (float)(time - hideItemTime);
			float frac = TheMath.Limit(t / revealTime, 0f, 1f);
			FloatRectangle parentSpaceHideEndBounds = new FloatRectangle(
				itemImage.Mama.ScreenToLocal(hideEndBounds.corner0),
				itemImage.Mama.ScreenToLocal(hideEndBounds.corner1));
			// The close lerps from the bounds computed above, so a close begun partway through the
			// reveal starts from that partial rectangle.
			currBounds.corner0 = Vector2.Lerp(currBounds.corner0, parentSpaceHideEndBounds.corner0,
				frac);
			currBounds.corner1 = Vector2.Lerp(currBounds.corner1, parentSpaceHideEndBounds.corner1,
				frac);

			//Quit at the end of the animation:
			if(t > revealTime)
				Game.StopState(this);
		}

		itemImage.LocalBounds = currBounds;
	}

	public override void Draw()
	{
		base.Draw();

		double time = Game.CurrentTime;
		float frac = TheMath.Limit((float)(time - showItemTime) / revealTime, 0f, 1f);

		//Fade to black:
		if(isClosing)
		{
			// Example: once fully revealed and 0.1 s into closing, frac is 1 × (1 − 0.303) ≈ 0.70,
			// which gives an overlay alpha of about 0.52.
			frac *= 1f - TheMath.Limit((float)(time - hideItemTime) / revealTime, 0f, 1f);
		}

		GUI.DrawRect(GUI.theSpriteBatch, TheGraphics.ViewportBounds.ToFloatRectangle(),
			new Color(.1f, .1f, .15f, .75f * frac), 0.001f);
	}
}

}
