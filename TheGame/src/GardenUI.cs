/*
 * Builds and drives the garden screen's interface: a left-hand braid panel with a portrait, frame
 * and command list, scrolling wave strips at the top and bottom, an inventory row at the bottom
 * right, and a tooltip and warning popup. Init creates every element once, wires them under theUI
 * and calls DoLayout. EnableUI attaches theUI to GUI.root and DisableUI detaches it. All state is
 * held in static fields; commandPage decides what RefreshCommandList puts into cmdList and what
 * DrawTileHighlights draws, and page changes in this file go through GotoPage. Update has to run
 * every frame to animate the inventory icons, the enlarged hover icon, the tooltip and the wave
 * strips.
 */
using System;
using System.Linq;
using Clunky;

namespace TheGame
{
    /// <summary>
    /// Static holder: every element and the current page are shared static fields, so there is a
    /// single garden interface at a time.
    /// </summary>
    public static class GardenUI
    {

        #region Types
        /// <summary>
        /// Root element of the garden interface and the receiver of clicks on the garden itself.
        /// Being solid lets it take presses, and a press reaches OnClickGarden only when the cursor
        /// is inside GetFocusArea, so presses over the braid panel or the wave strips never act on
        /// the garden.
        /// </summary>
        public class ViewportControlHandler : GUIElement
        {
            public ViewportControlHandler() : base()
            {
                IsSolid = true;
            }
            /// <summary>
            /// The override does nothing, so only presses handled by OnPressDown on this element
            /// lead to a garden action.
            /// </summary>
            protected override void OnPressDownBaby(GUIElement baby) { }
            protected override void OnPressDown()
            {
                if (Intersect.PointRectangle(Mouse.pos, GetFocusArea()))
                {
                    OnClickGarden();
                }
            }
        }
        /// <summary>
        /// Pages of the command list. commandPage starts as Main because Main is the first member
        /// and therefore the default of an uninitialised static enum field.
        /// </summary>
        public enum CommandPage { Main, Info, Watering, ConfirmQuit, ConfirmPullUp }

        #endregion

        #region Variables
        /// <summary>
        /// Every element that is shown sits below theUI, either directly or through braidImage and
        /// safeAreaContainer, so hiding or detaching theUI affects the whole interface.
        /// </summary>
        public static ViewportControlHandler theUI;
        public static GUIElement safeAreaContainer;
        /// <summary>
        /// Remembers which element or flower the mouse was last over, and when and where, so
        /// UpdateToolTip can delay, show and reposition the tooltip.
        /// </summary>
        public static FightyUI.MouseOverInfo mouseOverInfo;
        public static GUIList cmdList;
        public static GUIText commandPageHeader;  // heads commandList with stuff about current command page, if needed
        public static GUIText toolTip;          // terrible mouse over tooltips
        /// <summary>
        /// The braid panel and four wave strips. The second top and bottom strips are offset copies
        /// drawn one layer above the first pair, which gives a layered wave.
        /// </summary>
        public static GUIImage braidImage, topFadeImage, bottomFadeImage, topFadeImage2, bottomFadeImage2, frameBg, frameImage, frameMoveImage, frameBackImage;
        public static GUIImage portraitImage;
        public static GUIText portraitLabel;
        public static GUIList inventoryList;
        public static GUIText warningPopup;
        public static GUIImage mouseOverIcon; // icon that appears enlarged when the mouse hovers an inventoryList button
        public static GUIText mouseOverIconLabel;
        public static GUIImage mouseOverIconSource; // the source icon that is being mirrored in the mouseOverIcon
        // these are the ones that re-layout in response to what the selected Flower is / what command page is active
        public static GUIText healthLabel, waterLabel;
        /// <summary>
        /// These labels and buttons are built once in Init and adopted into cmdList again on every
        /// RefreshCommandList; several of them appear on more than one page.
        /// </summary>
        public static GUIButton cancelWaterButt, cancelPlantButt;
        public static GUIButton infoButt;
        public static GUIButton backButt;
        public static GUIButton pullUpButt;
        public static GUIButton confirmPullUpButt;
        public static GUIButton cancelPullUpButt;
        public static GUIButton plantButt;
        public static GUIButton waterButt;
        public static GUIButton quitButt;
        public static GUIButton confirmQuitButt;
        public static GUIButton cancelQuitButt;
        public static GUIText flowersToPlantText;
        public static GUIText flowersToWaterText;
        public static GUIButton waterCanButt;
        public static GUIImage waterCanIcon;
        /// <summary>
        /// Compared by reference in OnClickInInventory and UpdateMouseOverIcon, so it serves only
        /// as a unique identity.
        /// </summary>
        public static object waterCan;      // garden inventory button context for the special button to toggle the Watering Can menu
        public static Image waterIcon;      // minor icons
        public static Image shovelIcon;
        public static Image magnifyIcon;
        public static GUIText infoText;
        public static GUIImage infoMoveIcon;

        /// <summary>
        /// Assigned only in GotoPage, which rebuilds the command list whenever the value changes.
        /// </summary>
        public static CommandPage commandPage;
        #endregion

        #region Init
        /// <summary>
        /// Must run once before any other method here, because every other method reads these
        /// fields. The icons are loaded before the command buttons that use them, and DoLayout runs
        /// last because it measures the loaded textures.
        /// </summary>
        public static void Init()
        {
            theUI = new ViewportControlHandler();
            safeAreaContainer = new GUIElement();
            // Insets by 5% of the parent on each side: the rectangle is given as position and
            // size, so it runs from 0.05 to 0.95 on both axes.
            safeAreaContainer.LocalBounds = new FloatRectangle(0.05f, 0.05f, 0.9f, 0.9f);
            mouseOverInfo = new FightyUI.MouseOverInfo();
            cmdList = new GUIList();
            // Path.Combine joins with the platform separator, while the image paths further down
            // are written with forward slashes.
            waterIcon = ImageDepot.AcquireImage(System.IO.Path.Combine("Image", "garden", "waterIcon"));
            shovelIcon = ImageDepot.AcquireImage(System.IO.Path.Combine("Image", "garden", "shovelIcon"));
            magnifyIcon = ImageDepot.AcquireImage(System.IO.Path.Combine("Image", "garden", "magnifyIcon"));

            braidImage = new GUIImage();
            braidImage.image = ImageDepot.AcquireImage("Image/gui/braidTrim2");
            braidImage.resizeToFit = false;
            braidImage.localLayer = 0.02f;
            braidImage.IsSolid = true;

            topFadeImage = new GUIImage();
            topFadeImage.image = ImageDepot.AcquireImage("Image/gui/waveEdge");
            topFadeImage.repeatX = true;
            topFadeImage.localLayer = 0;
            topFadeImage.resizeToFit = false;
            topFadeImage.opacity = 0.7f;
            topFadeImage.scaleX = 1.0f;
            topFadeImage.scaleY = 1.0f;
            topFadeImage.tint = Clunky.Color.Black;

            topFadeImage2 = new GUIImage();
            // Each copy acquires the same texture again through its fileLocation, so all four
            // strips show one wave image.
            topFadeImage2.image = ImageDepot.AcquireImage(topFadeImage.image.fileLocation);
            topFadeImage2.repeatX = true;
            topFadeImage2.localLayer = 0.01f;
            topFadeImage2.resizeToFit = false;
            topFadeImage2.opacity = 0.7f;
            // Starting half a tile along the wave puts this copy out of step with topFadeImage;
            // after this, UpdateTopBottomAnimation overwrites the shift every frame.
            topFadeImage2.shiftX = 0.5f;
            topFadeImage2.scaleX = 1.0f;
            topFadeImage2.scaleY = 1.0f;
            topFadeImage2.tint = Clunky.Color.Black;

            bottomFadeImage = new GUIImage();
            bottomFadeImage.image = ImageDepot.AcquireImage(topFadeImage.image.fileLocation);
            bottomFadeImage.repeatX = true;
            bottomFadeImage.resizeToFit = false;
            bottomFadeImage.localLayer = 0;
            // The bottom strips reuse the top wave texture flipped vertically, so the wave faces
            // up from the bottom edge.
            bottomFadeImage.flipY = true;
            bottomFadeImage.opacity = 0.7f;
            bottomFadeImage.tint = Clunky.Color.Black;

            bottomFadeImage2 = new GUIImage();
            bottomFadeImage2.image = ImageDepot.AcquireImage(topFadeImage.image.fileLocation);
            bottomFadeImage2.repeatX = true;
            bottomFadeImage2.resizeToFit = false;
            bottomFadeImage2.localLayer = 0.01f;
            bottomFadeImage2.flipY = true;
            bottomFadeImage2.opacity = 0.7f;
            bottomFadeImage2.shiftX = 0.5f;
            bottomFadeImage2.tint = Clunky.Color.Black;

            inventoryList = new GUIList();
            inventoryList.localLayer = 0.03f;

            frameImage = new GUIImage();
            frameImage.image = ImageDepot.AcquireImage("Image/gui/roundFrame1");
            frameImage.resizeToFit = false;
            frameImage.centerX = true;
            frameImage.centerY = true;

            frameBg = new GUIImage();
            frameBg.resizeToFit = false;
            frameBg.centerX = true;
            frameBg.centerY = true;

            frameMoveImage = new GUIImage();
            frameMoveImage.resizeToFit = true;
            frameMoveImage.maintainAspectRatio = true;
            frameMoveImage.centerX = true;
            frameMoveImage.centerY = true;

            portraitImage = new GUIImage();
            portraitImage.resizeToFit = false;
            portraitImage.clampX = true;
            portraitImage.clampY = true;
            portraitImage.centerX = true;
            portraitImage.centerY = true;

            // Only commandPageHeader uses this colour; the other labels set their own.
            Clunky.Color labelColor = Clunky.Color.Black;

            // Shows the flower name or Garden over the portrait, in white text with a black shadow
            // so it reads over any image.
            portraitLabel = new GUIText("");
            portraitLabel.font = FightyUI.headerFont;
            portraitLabel.hasBackground = false;
            portraitLabel.alignX = GUIText.AlignX.Center;
            portraitLabel.alignY = GUIText.AlignY.Bottom;
            portraitLabel.hasShadow = true;
            portraitLabel.color = Clunky.Color.White;
            portraitLabel.shadowColor = Clunky.Color.Black;

            // Created here but adopted into cmdList only on the Watering, ConfirmPullUp and
            // ConfirmQuit pages, where RefreshCommandList sets its text.
            commandPageHeader = new GUIText("");
            commandPageHeader.hasBackground = false;
            commandPageHeader.font = FightyUI.headerFont;
            commandPageHeader.alignX = GUIText.AlignX.Center;
            commandPageHeader.alignY = GUIText.AlignY.Bottom;
            commandPageHeader.color = labelColor;

            // A single shared tooltip whose text, size and position UpdateToolTip rewrites each
            // time it is shown.
            toolTip = new GUIText("");
            toolTip.hasBackground = true;
            toolTip.panelArt = FightyUI.parchmentPanel;
            toolTip.font = FightyUI.detailsFont;
            toolTip.marginWidth = 20;
            toolTip.LocalBounds = new FloatRectangle(0.33f, 0.25f, 0.33f, 0.5f); // just basing at the center of the screen, we won't know the size of the text yet
            toolTip.localLayer = 1; // in front of everything
            toolTip.alignY = GUIText.AlignY.Center;
            toolTip.Disable();   // must be not enabled to not count as a possible MouseInput eventhandler, anything intersecting the tooltip would not propagate the event, apparently
            toolTip.Hide();
            toolTip.IsSolid = false;    // also meant to prevent it from taking mouse input disruptively

            // Used only on the ConfirmQuit page. RefreshCommandList fills it, attaches it to theUI
            // and centres it there, and detaches it again on every other refresh.
            warningPopup = new GUIText("");
            warningPopup.hasBackground = true;
            warningPopup.font = FightyUI.detailsFont;
            warningPopup.marginWidth = 20;
            warningPopup.LocalBounds = new FloatRectangle(0.375f, 0.375f, 0.25f, 0.25f); // just basing at the center of the screen, we won't know the size of the text yet
            warningPopup.localLayer = 1; // in front of everything
            warningPopup.alignX = GUIText.AlignX.Center;
            warningPopup.alignY = GUIText.AlignY.Center;

            // Each command button pairs a label, a click handler, a context left null and an icon,
            // and its getToolTip lambda supplies the hover text. The three cancel-style buttons
            // share OnClickBack, which returns to the Main page.
            cancelWaterButt = FightyUI.CreateCommandButton("Stop Watering", OnClickBack, null, FightyUI.cancelIcon);
            cancelWaterButt.getToolTip = () => { return "Put back the watering can."; };

            cancelPlantButt = FightyUI.CreateCommandButton("Cancel", OnClickBack, null, FightyUI.cancelIcon);
            cancelPlantButt.getToolTip = () => { return "Cancel planting this seed."; };

            quitButt = FightyUI.CreateCommandButton("Done", OnClickQuit, null, FightyUI.cancelIcon);
            quitButt.getToolTip = () => { return "Leave garden."; };

            confirmQuitButt = FightyUI.CreateCommandButton("Yes", OnClickConfirmQuit, null, FightyUI.okIcon);
            confirmQuitButt.getToolTip = () => { return "Leave garden."; };

            cancelQuitButt = FightyUI.CreateCommandButton("No", OnClickBack, null, FightyUI.cancelIcon);
            cancelQuitButt.getToolTip = () => { return "Resume gardening."; };

            // Info and Dig Up use the garden's own magnifier and shovel icons, which were loaded
            // at the start of Init.
            infoButt = FightyUI.CreateCommandButton("Info", OnClickInfo, null, magnifyIcon);
            infoButt.getToolTip = () => { return "Learn more about this plant."; };

            backButt = FightyUI.CreateCommandButton("Back", OnClickBack, null, FightyUI.okIcon);
            backButt.getToolTip = () => { return "Resume gardening."; };

            pullUpButt = FightyUI.CreateCommandButton("Dig Up", OnClickPullUp, null, shovelIcon);
            pullUpButt.getToolTip = () => { return "Dig up this plant."; };

            confirmPullUpButt = FightyUI.CreateCommandButton("Yes", OnClickConfirmPullUp, null, FightyUI.okIcon);
            confirmPullUpButt.getToolTip = () => { return "Dig up this plant."; };

            cancelPullUpButt = FightyUI.CreateCommandButton("No", OnClickBack, null, FightyUI.cancelIcon);
            cancelPullUpButt.getToolTip = () => { return "Leave this plant."; };

            plantButt = FightyUI.CreateCommandButton("Plant", OnClickPlant, null, shovelIcon);
            plantButt.getToolTip = () => { return "Plant this flower."; };

            waterButt = FightyUI.CreateCommandButton("Water", OnClickWaterFlower, null, waterIcon);
            waterButt.getToolTip = () => { return "Water this flower."; };

            // These labels carry only a prefix here; RefreshCommandList appends the current value
            // each time it adopts them.
            healthLabel = new GUIText("Health: ");
            healthLabel.alignX = GUIText.AlignX.Center;
            healthLabel.font = FightyUI.labelFont;
            healthLabel.hasBackground = false;
            healthLabel.hasShadow = false;
            healthLabel.color = new Clunky.Color(0.1f, 0.5f, 0.1f);
            healthLabel.getToolTip = () => { return "Keep your flowers watered or their health will decline."; };

            waterLabel = new GUIText("Water: ");
            waterLabel.alignX = GUIText.AlignX.Center;
            waterLabel.font = FightyUI.labelFont;
            waterLabel.hasBackground = false;
            waterLabel.hasShadow = false;
            waterLabel.color = new Clunky.Color(0.1f, 0.1f, 0.5f);
            waterLabel.getToolTip = () => { return "Keep your flowers watered or their health will decline."; };

            flowersToPlantText = new GUIText("Unplanted: ");
            flowersToPlantText.alignX = GUIText.AlignX.Center;
            flowersToPlantText.font = FightyUI.labelFont;
            flowersToPlantText.hasBackground = false;
            flowersToPlantText.hasShadow = false;
            flowersToPlantText.color = new Clunky.Color(0.1f, 0.5f, 0.1f);
            flowersToPlantText.getToolTip = () => { return "The flowers that still need to be planted."; };

            flowersToWaterText = new GUIText("Unwatered: ");
            flowersToWaterText.alignX = GUIText.AlignX.Center;
            flowersToWaterText.font = FightyUI.labelFont;
            flowersToWaterText.hasBackground = false;
            flowersToWaterText.hasShadow = false;
            flowersToWaterText.color = new Clunky.Color(0.1f, 0.1f, 0.5f);
            flowersToWaterText.getToolTip = () => { return "The flowers that still need to be watered."; };

            // Shown on the Info page, where GotoPage fills it with the flower's description and
            // centres it in the focus area.
            infoText = new GUIText("");
            infoText.alignX = GUIText.AlignX.Left;
            infoText.alignY = GUIText.AlignY.Top;
            infoText.font = FightyUI.detailsFont;
            infoText.hasBackground = false;
            infoText.hasShadow = false;
            infoText.color = Clunky.Color.White;

            infoMoveIcon = new GUIImage();
            infoMoveIcon.centerX = true;
            infoMoveIcon.centerY = true;
            infoMoveIcon.resizeToFit = true;
            infoMoveIcon.maintainAspectRatio = true;

            // Enlarged copy of the hovered inventory icon. UpdateMouseOverIcon attaches it to
            // theUI on each frame it is needed, and ClearMouseOverIcon removes it.
            mouseOverIcon = new GUIImage();
            mouseOverIcon.centerX = true;
            mouseOverIcon.centerY = true;
            mouseOverIcon.resizeToFit = true;
            mouseOverIcon.maintainAspectRatio = true;

            mouseOverIconLabel = new GUIText("");
            mouseOverIconLabel.panelArt = null;
            mouseOverIconLabel.hasBackground = false;
            mouseOverIconLabel.hasShadow = true;
            mouseOverIconLabel.shadowColor = Clunky.Color.Black;
            mouseOverIconLabel.color = Clunky.Color.White;
            mouseOverIconLabel.font = FightyUI.detailsFont;
            mouseOverIconLabel.alignX = GUIText.AlignX.Center;
            mouseOverIconLabel.alignY = GUIText.AlignY.Bottom;
            mouseOverIconLabel.marginWidth = 0;
            mouseOverIconLabel.IsSolid = false;
            // Sits directly above the enlarged icon: it has the same width and half the height,
            // and starts half a height above the icon's top edge. It is not solid, so it does not
            // catch the mouse.
            mouseOverIconLabel.LocalBounds = new FloatRectangle(0,-0.5f,1,0.5f);
            mouseOverIcon.Adopt(mouseOverIconLabel);

            // A fresh object serves only as the identity of the watering can button's context, so
            // no flower can ever match it.
            waterCan = new object();
            // The can button is built the same way as a flower button; its icon is given the water
            // icon directly.
            waterCanButt = CreateInventoryButton(waterCan, out waterCanIcon);
            waterCanIcon.image = waterIcon;

            // The braid panel carries the portrait, its label, the command list and the frame.
            // safeAreaContainer holds the inventory row, and theUI holds all of these plus the
            // wave strips and the tooltip, so detaching theUI removes everything at once.
            braidImage.Adopt(portraitLabel);
            braidImage.Adopt(portraitImage);
            braidImage.Adopt(cmdList);
            braidImage.Adopt(frameBg);
            braidImage.Adopt(frameImage);

            safeAreaContainer.Adopt(inventoryList);

            theUI.Adopt(braidImage);
            theUI.Adopt(topFadeImage);
            theUI.Adopt(bottomFadeImage);
            theUI.Adopt(topFadeImage2);
            theUI.Adopt(bottomFadeImage2);
            theUI.Adopt(safeAreaContainer);
            theUI.Adopt(toolTip);

            // Layout is kept in a separate method so it can be rerun; it reads texture sizes and
            // the viewport size in pixels.
            DoLayout();
        }

        /// <summary>
        /// Converts the pixel sizes of the braid and wave textures into fractions of the viewport,
        /// so the panel keeps its pixel width at any resolution. It then places the portrait, frame
        /// and command list in the braid's own local space.
        /// </summary>
        public static void DoLayout()
        {
            // Braid width as a viewport fraction, with one pixel added to the texture width: a
            // 200-pixel texture on a 1920-pixel viewport gives 201 / 1920, about 0.105.
            float braidW = ((float)braidImage.image.texture.Bounds.Width + 1) / (float)TheGraphics.ViewportBounds.Width;
            // The braid starts at the safe area's left edge, 0.05, and runs the full height of the
            // screen.
            braidImage.LocalBounds = new FloatRectangle(safeAreaContainer.LocalBounds.Left, 0, braidW, 1);
            float topFadeH = (float)topFadeImage.image.texture.Bounds.Height / (float)TheGraphics.ViewportBounds.Height;
            // Starting at -0.5 with width 1.6, the strips reach 1.1 and so overhang both screen
            // edges; topFadeH is the wave's height as a fraction of the viewport height.
            topFadeImage.LocalBounds = new FloatRectangle(-0.5f, 0, 1.6f, topFadeH);
            topFadeImage2.LocalBounds = topFadeImage.LocalBounds;
            // The bottom strip ends exactly at the bottom edge: a 64-pixel wave on a 1080-pixel
            // viewport gives topFadeH of about 0.059, so the strip starts at about 0.941.
            bottomFadeImage.LocalBounds = new FloatRectangle(-0.5f, 1.0f - topFadeH, 1.6f, topFadeH);
            bottomFadeImage2.LocalBounds = bottomFadeImage.LocalBounds;

            // screen heights converted into the braid's local space
            float portraitTop = (0.075f - braidImage.LocalBounds.corner0.Y) / braidImage.LocalBounds.Height;
            // With the braid at y 0 and height 1, these conversions leave the values unchanged,
            // giving a portrait label band from 0.075 to 0.125. Using the formula keeps the same
            // screen heights if the braid's vertical bounds change.
            float portraitBottom = (0.125f - braidImage.LocalBounds.corner0.Y) / braidImage.LocalBounds.Height;

            float frameTop = portraitBottom;
            // The frame fills the band from 0.125 down to 0.3 of the braid, directly under the
            // portrait label.
            float frameBottom = (0.3f - braidImage.LocalBounds.corner0.Y) / braidImage.LocalBounds.Height;

            frameBg.LocalBounds = new FloatRectangle(0, frameTop, 1, frameBottom - frameTop);
            // Layers set the drawing order inside the braid: background 0.1, portrait 0.2, frame
            // 0.25, label 0.3 and command list 0.5.
            frameBg.localLayer = 0.1f;
            portraitImage.localLayer = 0.2f;
            frameImage.LocalBounds = frameBg.LocalBounds;
            frameImage.localLayer = 0.25f;

            // The move icon takes a quarter-size square at the top of the frame, a quarter of the
            // way in from its left edge.
            frameMoveImage.LocalBounds = new FloatRectangle(0.25f, 0, 0.25f, 0.25f);
            frameImage.Adopt(frameMoveImage);

            portraitLabel.localLayer = 0.3f;

            portraitLabel.LocalBounds = new FloatRectangle(0, portraitTop, 1, portraitBottom - portraitTop);

            // Height of one command icon as a viewport fraction: a 64-pixel icon on a 1080-pixel
            // viewport gives about 0.059.
            float squareSize = (float)FightyUI.commandIconScreenSize / (float)TheGraphics.ViewportBounds.Height;
            
            // cmdListY serves as the horizontal inset on both sides. The list therefore spans
            // 0.075 to 0.925 of the braid width, starts at the frame's bottom and is one icon tall
            // in braid units.
            float cmdListY = 0.075f;
            cmdList.align = GUIList.LayoutAlign.TopToBottom;
            cmdList.LocalBounds = new FloatRectangle(cmdListY, frameBottom, 1 - cmdListY * 2, squareSize / braidImage.LocalBounds.Height);
            cmdList.fitInside = false;
            cmdList.localLayer = 0.5f;

            inventoryList.align = GUIList.LayoutAlign.RightToLeft;
            // A small rectangle at the bottom right of the safe area, 0.97 to 1.0 across and 0.95
            // to 1.0 down. The list is set to lay out right to left from there, with fitInside
            // off.
            inventoryList.LocalBounds = new FloatRectangle(0.97f, 0.95f, 0.03f, 0.05f);
            inventoryList.fitInside = false;

            FloatRectangle infoBounds = new FloatRectangle(0.2f, 0.6f, 0.8f, 0.3f);
            // Starting from x 0.2 and width 0.8, moving each side in by 0.2 leaves the text
            // between 0.4 and 0.8 across, and from 0.6 to 0.9 down. GotoPage replaces these bounds
            // when the Info page opens.
            infoBounds.corner0.X += 0.2f; // center and/or leave margins, dunno
            infoBounds.corner1.X -= 0.2f;
            infoText.LocalBounds = infoBounds;

            // A 0.1 square placed just left of the text and level with its top.
            infoMoveIcon.LocalBounds = new FloatRectangle(infoBounds.Left - 0.1f, infoBounds.Top, 0.1f, 0.1f);
        }
        #endregion

        #region Gui State Handlers
        public static void HideAllUI()
        {
            theUI.Hide();
        }
        public static void ShowAllUI()
        {
            theUI.Show();
        }
        /// <summary>
        /// Attaches theUI under GUI.root only when it has no parent, so repeated calls do not adopt
        /// it twice. It then forces the Main page and rebuilds the portrait, command list and
        /// inventory row from the current garden state.
        /// </summary>
        public static void EnableUI()
        {
            if (theUI.Mama == null)
            {
                GUI.root.Adopt(theUI);
            }
            GotoPage(CommandPage.Main, true);
            RefreshSelectedFlowerUI();
            RefreshInventoryList();
        }
        /// <summary>
        /// Detaches the whole interface and drops the portrait image and the command list contents;
        /// EnableUI rebuilds both.
        /// </summary>
        public static void DisableUI()
        {
            GUI.root.Disown(theUI);
            portraitImage.image = null;
            cmdList.ForceDisownAll();
        }
        #endregion

        #region Per tick update stuff
        /// <summary>
        /// The order matters. Inventory icons slide first, then the enlarged hover icon copies
        /// their bounds for this frame, then the tooltip is updated, then the wave strips move.
        /// </summary>
        public static void Update()
        {
            UpdateInventoryList();
            UpdateMouseOverIcon();
            UpdateToolTip();
            UpdateTopBottomAnimation();
        }

        /// <summary>
        /// Draws blinking hex outlines on the HUD according to the page: free hexes while an
        /// unplanted flower is selected, or watering targets on the Watering page.
        /// </summary>
        public static void DrawTileHighlights()
        {
            float now = (float)Game.CurrentTime;
            // The fractional part of the current time drives a one-second cycle: at time 3.4 it is
            // 0.4.
            float zeroToOne = TheMath.Limit(now - TheMath.FloatToInt(now, FloatToIntConversion.Floor), 0, 1);
            // Rescales the value into 0.25 to 1; with linear interpolation, 0.4 becomes 0.55.
            zeroToOne = TheMath.Lerp(0.25f, 1, zeroToOne);
            // The alpha ramps up in the first half of the range and fades in the second. A value
            // of 0.55 is past 0.5, which gives Lerp(1, 0, 0.1), or 0.9 if linear. Since zeroToOne
            // is at least 0.25 here, the rising branch starts at about 0.625.
            float oneZeroToOne = zeroToOne < 0.5f ? TheMath.Lerp(0.25f, 1, zeroToOne / 0.5f) : TheMath.Lerp(1, 0.0f, (zeroToOne - 0.5f) / 0.5f);
            switch (commandPage)
            {
                default:
                    break;
                case CommandPage.Main:      // highlight plantable positions with red or green highlight on the HUD
                    // Plantable hexes are shown only when the selected flower is unplanted and
                    // still alive.
                    if (TheGarden.selectedFlower != null && !TheGarden.selectedFlower.IsPlanted && !TheGarden.selectedFlower.IsDead)
                    {
                        Color commonColor = new Color(1, 1, 1, oneZeroToOne);
                        // The map is indexed [column, row] relative to the hex map bounds, as the
                        // loops below show.
                        bool[,] layout = TheGarden.GetOccupiedMap();

                        IntRectangle bounds = TheGarden.GetHexMapBounds();
                        // The hovered hex is drawn only while the garden state is on top and the
                        // game window has focus.
                        if (GardenGameState.Instance.IsTopState && Game.HasFocus)
                        {
                            IntVector3 hexCenter = FightyUI.GetMouseHex(0);
                            IntVector2 coords = Hexy.GetHexMapCoords(hexCenter.GetXy(), bounds); // using consistent column and rows as bounds, but also row-column coords as position
                            if (TheGarden.AreCoordinatesInBounds(coords, layout.GetLength(0), layout.GetLength(1)))
                            {
                                bool isOccupied = layout[coords.X, coords.Y] == true;
                                // The outline is red over an occupied hex and green over a free
                                // one.
                                Color outlineColor = isOccupied ? new Color(1, 0, 0, oneZeroToOne) : new Color(0, 1, 0, oneZeroToOne);
                                Hexy.DrawToHUDFromCenter(hexCenter.ToVector3(), outlineColor, zeroToOne);
                                // Marking the hovered cell as occupied stops the scan below from
                                // drawing the white outline over the red or green one.
                                layout[coords.X, coords.Y] = true;
                            }
                        }
                        IntVector3 scanHexCenter = new IntVector3(Hexy.hexWidthTiles / 2, Hexy.hexHeightTiles / 2, 0);
                        // Centre of the first hex in the first row of the bounds, in tile units:
                        // the bounds' top-left corner times the hex width and row height, plus
                        // half a hex.
                        IntVector3 scanRowCenter = new IntVector3(bounds.corner0.X * Hexy.hexWidthTiles, bounds.corner0.Y * Hexy.hexRowHeightTiles, 0) + scanHexCenter;
                        for (int i = 0; i < layout.GetLength(1); ++i)
                        {
                            int j = bounds.corner0.Y + i; // point in hex map (axial) coords
                            // In C# the remainder of a negative odd number is -1, so comparing
                            // against zero treats negative odd rows as odd too: row 3 and row -3
                            // are both shifted.
                            bool isOddRow = (j % 2 != 0);
                            // hexPositions are most easily calculated from row anchors assuming positions are computed hex centers, offset by half a hexwidth on odd rows
                            IntVector3 anchor = scanRowCenter + new IntVector3(isOddRow ? -Hexy.hexWidthTiles / 2 : 0, i * Hexy.hexRowHeightTiles, 0);

                            // Each column step moves the anchor one hex width to the right.
                            for (int k = 0; k < layout.GetLength(0); ++k)
                            {
                                // Free cells get the blinking white outline. Occupied cells are
                                // skipped, and so is the hovered cell.
                                if (!layout[k,i])
                                {
                                    Hexy.DrawToHUDFromCenter(anchor.ToVector3(), commonColor, zeroToOne);
                                }
                                anchor.X += Hexy.hexWidthTiles;
                            }
                        }
                    }
                    break;
                case CommandPage.Watering:
                    Color waterColor = new Color(0.5f, 0.5f, 1.0f);
                    
                    // While a watering animation runs, the hex it targets is outlined. The target
                    // is the hovered planted flower's position, or otherwise the hex centre
                    // nearest to where the can was set down.
                    if (TheGarden.waterCanProgressRemaining > 0)
                    {
                        IntVector2 targetPos = (TheGarden.mouseOverFlower != null && TheGarden.mouseOverFlower.IsPlanted)
                            ? TheGarden.mouseOverFlower.position : Hexy.SnapToHexCenter(IntVector2.FromVector2(TheGarden.waterCanWorldPosition));
                        // Nothing is drawn for targets with a negative Y.
                        if (targetPos.Y >= 0)
                        {
                            Hexy.DrawToHUDFromCenter(Vector3.FromXyAndZ(targetPos.ToVector2(), 0), waterColor, 0.9f);
                        }
                    }
                    Color highlightColor = new Color(0.5f, 0.5f, 1.0f, oneZeroToOne);
                    // Every planted, living flower below its maximum water blinks in light blue as
                    // a watering target.
                    foreach (GardenFlower flower in TheGarden.allFlowers)
                    {
                        if (flower.IsPlanted && flower.water < flower.MaxWater && !flower.IsDead)
                        {
                            Hexy.DrawToHUDFromCenter(Vector3.FromXyAndZ(flower.position.ToVector2(), 0), highlightColor, zeroToOne);
                        }
                    }
                    break;
                case CommandPage.Info:
                    break;
            }
        }

        /// <summary>
        /// Scrolls the wave strips. The shift advances by a quarter of the elapsed seconds and
        /// wraps into 0 to 1, so one cycle takes four seconds: at 0.99 with a 0.1-second frame it
        /// becomes 1.015, which wraps to 0.015.
        /// </summary>
        static void UpdateTopBottomAnimation()
        {
            float shiftMe = topFadeImage.shiftX;
            float cyclePeriod = 4;

            shiftMe += Game.FrameDeltaTime / cyclePeriod;

            shiftMe = shiftMe - TheMath.FloatToInt(shiftMe, FloatToIntConversion.Floor);

            topFadeImage.shiftX = shiftMe;
            // The second strip moves at twice the rate with a half-tile offset. Its value is not
            // wrapped, so it ranges from 0.5 up to 2.5.
            topFadeImage2.shiftX = (topFadeImage.shiftX * 2) + 0.5f;
            // The bottom strips copy the top shifts, so both edges move together.
            bottomFadeImage.shiftX = topFadeImage.shiftX;
            bottomFadeImage2.shiftX = topFadeImage2.shiftX;
        }

        /// <summary>
        /// Each frame, works out which element or flower the mouse is over. It shows the shared
        /// tooltip once the mouse rests, hides it when the target changes, and places it beside the
        /// cursor.
        /// </summary>
        static void UpdateToolTip()
        {
            float time = (float)Game.CurrentTime;
            // The previous hover target, kept so the code can notice when the mouse moves to
            // something new.
            GUIElement lastMouseOverElement = mouseOverInfo.guiy;
            object lastMouseOverSubObject = mouseOverInfo.subObject;
            GUIElement guilyMouseOver = null;
            string text = "";
            object newMouseOverSubObject = null;
            if(theUI.IsEnabled)
            {
                // A GUI element that supplies a tooltip takes precedence over a flower in the
                // garden.
                guilyMouseOver = GUI.GetToolTipSource();
                text = guilyMouseOver != null ? guilyMouseOver.getToolTip() : "";
                if(guilyMouseOver == null && TheGarden.mouseOverFlower != null)
                {
                    // With no GUI source, a hovered flower becomes the sub-object and theUI stands
                    // in as the element. The text lists the flower's name, health and water on
                    // three lines.
                    newMouseOverSubObject = TheGarden.mouseOverFlower;
                    guilyMouseOver = theUI; // filler, depends on TheGarden.mouseOverFlower lasting at least as long as there is tooltip text or we can't get it to return it if we only check it here, *just* on the time shift between mouseover and the tooltip... probably fine
                    text = TheGarden.mouseOverFlower.FlowerName + "\nHealth: " + TheGarden.mouseOverFlower.HealthText + "\nWater: " + TheGarden.mouseOverFlower.WaterText;
                }
            }
            if(guilyMouseOver != null)
            {
                // Set replaces the stored target on every frame that something is hovered; Clear
                // runs only when something was stored.
                mouseOverInfo.Set(guilyMouseOver, newMouseOverSubObject);
            }
            else if(mouseOverInfo.IsSet)
            {
                mouseOverInfo.Clear();
            }

            // When Mouse.LBP() is true over a disabled button, the tooltip appears at once, so a
            // button that cannot be used still explains itself. Any other press hides the tooltip
            // and records the press position, which blocks reshowing until the mouse leaves that
            // point.
            if(Mouse.LBP())
            {
                if(guilyMouseOver is GUIButton butt && !butt.IsEnabled) 
                {
                    toolTip.text = text;
                    toolTip.ResizeToText(true, true);
                    toolTip.Enable();
                    toolTip.Show();
                }
                else
                {
                    toolTip.Hide();
                    mouseOverInfo.Clear();
                    mouseOverInfo.lastMouseOverPos = Mouse.Position;
                }
            }
            if(toolTip.IsShown)
            {
                mouseOverInfo.lastMouseOverPos = Mouse.Position;       // keep updated while it's up, so the ToolTip hidden/show logic can compare when you move away from it.
            }
            else
            {
                // While the tooltip is hidden, moving away from the recorded position resets it to
                // zero, which allows the tooltip to show again.
                if(mouseOverInfo.lastMouseOverPos != IntVector2.Zero && IntVector2.Length(Mouse.Position - mouseOverInfo.lastMouseOverPos) > 0)   // invalidate mouse over states once the mouse moved
                {
                    mouseOverInfo.lastMouseOverPos = IntVector2.Zero;
                }
                // Any change between this and the previous mouse state restarts the rest timer.
                int mouseDeltaSqrd = IntVector2.LengthSquared(new IntVector2(Mouse.mouseState.X, Mouse.mouseState.Y) - new IntVector2(Mouse.previousState.X, Mouse.previousState.Y));
                if(mouseDeltaSqrd > 0)
                {
                    mouseOverInfo.lastMouseOverTime = time;   // stave off the decision for another timespan if the mouse is still moving, when not over a ToolTip
                }
            }
            if(mouseOverInfo.IsSet)
            {
                if(toolTip.IsShown)
                {
                    // Moving from one target to another hides the tooltip at once; the new text
                    // appears only after the rest delay below.
                    if(mouseOverInfo.guiy != lastMouseOverElement || mouseOverInfo.subObject != lastMouseOverSubObject)
                    {
                        toolTip.text = "";
                        toolTip.Disable();
                        toolTip.Hide();   // hide the tooltip IMMEDIATELY if it's still up from the last overed object when the player calls the GUI over a new piece
                    }
                }
                else if(!toolTip.IsShown && time - mouseOverInfo.lastMouseOverTime > 0.1f && Mouse.Position != mouseOverInfo.lastMouseOverPos)
                {
                    // Shown once the mouse has rested on the target for more than 0.1 seconds and
                    // is not at the recorded press position.
                    toolTip.text = text;
                    toolTip.ResizeToText(true, true);
                    toolTip.Enable();
                    toolTip.Show();
                }
            }
            else if(toolTip.IsShown)
            {
                // With nothing hovered, the tooltip is emptied and hidden.
                toolTip.text = "";
                toolTip.Disable();
                toolTip.Hide();
            }
            
            if(toolTip.IsShown)
            {
                // The tooltip's current screen rectangle supplies the size used for placing it.
                FloatRectangle textRectAroundCursor = toolTip.ComputeBounds();
                Vector2 textSize = textRectAroundCursor.corner1 - textRectAroundCursor.corner0;
                // The default place is left of the cursor, the tooltip's width plus 10 pixels
                // away.
                Vector2 place = Mouse.Position.ToVector2() + new Vector2(-textSize.X - 10, 0); // place to the left of the mouse cursor
                if(mouseOverInfo.guiy != theUI)
                {
                    // For a GUI source, the position is adjusted against that element's stored
                    // bounds and the safe area.
                    place = FightyUI.GetAdjustedFloatingUIScreenPosition(place, textSize, mouseOverInfo.bounds, safeAreaContainer.ComputeBounds(), false);
                }
                else if(mouseOverInfo.subObject is GardenFlower flower)
                {
                    // For a flower, a screen rectangle is built from two world points a third of a
                    // hex width and height either side of its position, and the tooltip's position
                    // is adjusted against that rectangle.
                    FloatRectangle targetFlowerBounds = new FloatRectangle(Camera.WorldToPixel(Vector3.FromXyAndZ((flower.position.ToVector2() - new Vector2(Hexy.hexWidthTiles * 0.33f, Hexy.hexHeightTiles * 0.33f)), 0)), Camera.WorldToPixel(Vector3.FromXyAndZ((flower.position.ToVector2() + new Vector2(Hexy.hexWidthTiles * 0.33f, Hexy.hexHeightTiles * 0.33f)), 0)));
                    place = FightyUI.GetAdjustedFloatingUIScreenPosition(place, textSize, targetFlowerBounds, safeAreaContainer.ComputeBounds(), false);
                }
                // The screen position is converted into the parent's local coordinates, and the
                // tooltip keeps the local size that ResizeToText gave it.
                Vector2 placeLocal = toolTip.Mama.ScreenToLocal(place, toolTip.Mama.ComputeBounds());
                Vector2 localSize = toolTip.LocalBounds.corner1 - toolTip.LocalBounds.corner0;
                toolTip.LocalBounds = new FloatRectangle(placeLocal, placeLocal + localSize);
            }
        }

        /// <summary>
        /// Refreshes the portrait first and then the command list; both read
        /// TheGarden.selectedFlower and commandPage.
        /// </summary>
        public static void RefreshSelectedFlowerUI()
        {
            RefreshPortrait();
            RefreshCommandList();
        }

        /// <summary>
        /// Empties cmdList and rebuilds it from commandPage and the selected flower. The warning
        /// popup is detached first, so it stays up only when ConfirmQuit is the page just built.
        /// </summary>
        public static void RefreshCommandList()
        {
            cmdList.ForceDisownAll();
            commandPageHeader.text = "";
            if(warningPopup.Mama != null)
            {
                warningPopup.Mama.Disown(warningPopup);
            }
            switch(commandPage)
            {
                default:
                    break;

                case CommandPage.Main:
                    if(TheGarden.selectedFlower != null)
                    {
                        // A weed shows a dig-up button only when it is planted, and never shows
                        // health or water.
                        if(TheGarden.selectedFlower.IsWeed)
                        {
                            if(TheGarden.selectedFlower.IsPlanted)
                            {
                                cmdList.Adopt(pullUpButt);
                            }
                        }
                        else
                        {
                            // Health is shown only once the flower has grown past the Seed status;
                            // this relies on the enum order of GardenFlower.Status.
                            if(TheGarden.selectedFlower.status > GardenFlower.Status.Seed)
                            {
                                healthLabel.text = "Health: " + TheGarden.selectedFlower.HealthText;
                                cmdList.Adopt(healthLabel);
                            }
                            if(TheGarden.selectedFlower.IsPlanted)
                            {
                                waterLabel.text = "Water: " + TheGarden.selectedFlower.WaterText;
                                cmdList.Adopt(waterLabel);
                                cmdList.Adopt(pullUpButt);
                            }
                        }
                        // Info is offered for any selection, weed or not, and every Main page ends
                        // with the Done button.
                        cmdList.Adopt(infoButt);
                    }
                    else
                    {
                        // With nothing selected, the page shows how many flowers remain unplanted
                        // and unwatered.
                        flowersToPlantText.text = "Unplanted: " + TheGarden.GetUnplanted();
                        flowersToWaterText.text = "Unwatered: " + TheGarden.GetUnwatered();
                        cmdList.Adopt(flowersToPlantText);
                        cmdList.Adopt(flowersToWaterText);
                    }

                    cmdList.Adopt(quitButt);

                    break;

                case CommandPage.Info:
                    // The Info page repeats the health and water labels but offers only Back;
                    // GotoPage places the description itself.
                    if(TheGarden.selectedFlower != null && !TheGarden.selectedFlower.IsWeed)
                    {
                        if(TheGarden.selectedFlower.status > GardenFlower.Status.Seed)
                        {
                            healthLabel.text = "Health: " + TheGarden.selectedFlower.HealthText;
                            cmdList.Adopt(healthLabel);
                        }
                        if(TheGarden.selectedFlower.IsPlanted)
                        {
                            waterLabel.text = "Water: " + TheGarden.selectedFlower.WaterText;
                            cmdList.Adopt(waterLabel);
                        }
                    }
                    cmdList.Adopt(backButt);

                    break;

                // The watering page has a header, the unwatered count and a button that returns to
                // Main.
                case CommandPage.Watering:
                    commandPageHeader.text = "Water";
                    cmdList.Adopt(commandPageHeader);
                    flowersToWaterText.text = "Unwatered: " + TheGarden.GetUnwatered();
                    cmdList.Adopt(flowersToWaterText);
                    cmdList.Adopt(cancelWaterButt);

                    break;
                case CommandPage.ConfirmPullUp:
                    commandPageHeader.text = "Dig Up?";
                    cmdList.Adopt(commandPageHeader);
                    cmdList.Adopt(confirmPullUpButt);
                    cmdList.Adopt(cancelPullUpButt);
                    
                    break;

                case CommandPage.ConfirmQuit:
                    commandPageHeader.text = "Leave Garden?";
                    cmdList.Adopt(commandPageHeader);
                    {
                        // The counts are fetched once and reused for the labels, the warning text
                        // and the exit check.
                        int flowersToPlant = TheGarden.GetUnplanted();
                        int flowersToWater = TheGarden.GetUnwatered();
                        flowersToPlantText.text = "Unplanted: " + flowersToPlant;
                        flowersToWaterText.text = "Unwatered: " + flowersToWater;
                        cmdList.Adopt(flowersToPlantText);
                        cmdList.Adopt(flowersToWaterText);
                        // The message depends on which counts are positive. With 2 unplanted and 0
                        // unwatered the middle branch runs, giving There are 2 unplanted flowers.
                        if(flowersToPlant > 0 || flowersToWater > 0)
                        {
                            warningPopup.headerText = "Your work is not done!";
                            if(flowersToPlant > 0 && flowersToWater > 0)
                            {
                                warningPopup.text = "There are " + flowersToPlant + " unplanted flowers and " + flowersToWater + " unwatered.\nUnplanted flowers cannot grant you their power.\nUnwatered flowers may eventually die.";
                            }
                            else if(flowersToPlant > 0)
                            {
                                warningPopup.text = "There are " + flowersToPlant + " unplanted flowers.\nUnplanted flowers cannot grant you their power.";
                            }
                            else
                            {
                                warningPopup.text = "There are " + flowersToWater + " unwatered flowers.\nUnwatered flowers may eventually die.";
                            }
                        }
                        else
                        {
                            // When all the work is done, the popup drops its header and shows a
                            // thank-you instead.
                            warningPopup.headerText = null;
                            warningPopup.text = "The spirits of the Sacred Garden thank you.";
                        }
                        if(warningPopup.Mama != null)
                        {
                            warningPopup.Mama.Disown(warningPopup);
                        }
                        // The popup is attached to theUI, sized to its text, centred on the middle
                        // of theUI's local space and grown by 0.02. Its layer of 0.95 sits below
                        // the enlarged hover icon at 0.99 and the tooltip at 1.
                        theUI.Adopt(warningPopup);
                        warningPopup.ResizeToText(true, true);
                        FloatRectangle popupBounds = warningPopup.LocalBounds;
                        popupBounds.CenterAtPoint(new Vector2(0.5f, 0.5f));
                        popupBounds.ExpandBy(0.02f);
                        warningPopup.LocalBounds = popupBounds;
                        warningPopup.localLayer = 0.95f;
                        // When mustPlantBeforeExiting is set and any flower is unplanted, Yes is
                        // left out, so the only choice is No.
                        if(!TheGarden.mustPlantBeforeExiting || flowersToPlant <= 0)
                        {
                            cmdList.Adopt(confirmQuitButt);
                        }
                        cmdList.Adopt(cancelQuitButt);
                   }

                    break;
            }
        }

        /// <summary>
        /// Returns an empty string when the flower has no move hooks or no party names. Otherwise
        /// it returns a sentence naming the flower, the party members and the move description.
        /// </summary>
        public static string GetMagicDescriptionForFlower(GardenFlower flower)
        {
            FightMove.UIHooks uiHooksIfValid = flower?.move?.GetUIHooks();
            int magicUserCount = flower.GetPartyNameList().Length;
            return (uiHooksIfValid == null || magicUserCount == 0) ? "" : "While " + flower.FlowerName + " blooms in the Sacred Garden\n" + flower.GetReadablePartyNames() + " can perform " + uiHooksIfValid.Description;
        }

        /// <summary>
        /// Any magic text comes before the flower description, separated by a blank line.
        /// </summary>
        public static string GetFullDescriptionForFlower(GardenFlower flower)
        {
            string uiHooksDescription = GetMagicDescriptionForFlower(flower);
            return (uiHooksDescription != "") ? (uiHooksDescription + "\n\n" + flower.FlowerDescription) : (flower.FlowerDescription);
        }

        /// <summary>
        /// Sizes the portrait from the frame texture's pixel size, taken as fractions of the
        /// braid's screen size. The result is centred on the frame horizontally, aligned to its
        /// top, then scaled about its centre.
        /// </summary>
        public static void SetPortraitImage(Clunky.Image img, float scale = 1.0f)
        {
            portraitImage.image = img;
            FloatRectangle frameRect = frameImage.image.texture.Bounds;
            // Frame texture height over braid screen height gives the frame's height in
            // braid-local units: a 180-pixel frame in a 1080-pixel braid gives about 0.167.
            float verticalScale = (float)frameRect.Height / (float)braidImage.ComputeBounds().Height; // proportion of that section the frame is taking up
            FloatRectangle texRect = frameImage.image.texture.Bounds;
            // The same for width: 180 pixels over a 201-pixel braid gives about 0.896.
            float bottomHalfScale = (float)texRect.Width / (float)braidImage.ComputeBounds().Width;
            FloatRectangle subBounds = frameImage.LocalBounds;
            subBounds.corner1.Y = subBounds.corner0.Y + verticalScale;
            float halfWidth = (bottomHalfScale) / 2.0f;
            float widthSpan = bottomHalfScale;
            // The rectangle is re-centred on the frame's horizontal centre at that width.
            subBounds.corner0.X = subBounds.Center.X - halfWidth * 1.0f;
            subBounds.corner1.X = subBounds.corner0.X + widthSpan;
            // A scale of 0.5 halves the rectangle about its centre, so 0.896 by 0.167 becomes
            // 0.448 by 0.083.
            subBounds.ScaleFromCenter(scale);
            portraitImage.LocalBounds = subBounds;
            // These settings override the ones from Init, so the image is fitted inside these
            // bounds with its aspect ratio kept.
            portraitImage.resizeToFit = true;
            portraitImage.maintainAspectRatio = true;
            portraitImage.centerX = true;
            portraitImage.centerY = true;
    }

        /// <summary>
        /// The Watering page shows the can under the Garden label. A selection shows the flower's
        /// name and current image, and with nothing selected the picture is cleared.
        /// </summary>
        public static void RefreshPortrait()
        {
            if(commandPage == CommandPage.Watering)
            {
                portraitLabel.text = "Garden";
                SetPortraitImage(TheGarden.waterCanTexture, 0.5f);
            }
            else if(TheGarden.selectedFlower != null)
            {
                portraitLabel.text = TheGarden.selectedFlower.FlowerName;

                SetPortraitImage(TheGarden.selectedFlower.CurrentImage, 0.5f);
            }
            else
            {
                portraitLabel.text = "Garden";
                portraitImage.image = null;
            }
            // The move icon follows the selected flower even on the Watering page. The flower is
            // captured in a local, so the tooltip lambda keeps describing that flower.
            GardenFlower flowerForInfo = TheGarden.selectedFlower;
            FightMove.UIHooks uiHooks = flowerForInfo?.move?.GetUIHooks();
            if(uiHooks != null)
            {
                frameMoveImage.image = FightyUI.GetIconForMove(uiHooks);
                frameMoveImage.getToolTip = () => { return GetMagicDescriptionForFlower(flowerForInfo); };
                // The icon is solid only while it has an image, so an empty frame takes no mouse
                // input and offers no tooltip.
                frameMoveImage.IsSolid = true;
            }
            else
            {
                frameMoveImage.image = null;
                frameMoveImage.IsSolid = false;
                frameMoveImage.getToolTip = null;
            }
        }

        // sets a page state, if not currently in that one, plus forces a commandList update and set new state if wanted
        public static void GotoPage(CommandPage page, bool forceRefresh = false)
        {
            // Opening Info with a selection fills in the description and move icon and places them
            // in the safe area. Any other page, or Info without a selection, removes them.
            if(page == CommandPage.Info && TheGarden.selectedFlower != null)
            {
                GardenFlower infoFlower = TheGarden.selectedFlower;

                infoText.text = GetFullDescriptionForFlower(infoFlower);
                FightMove.UIHooks uiHooks = infoFlower?.move?.GetUIHooks();
                infoMoveIcon.image = uiHooks != null ? FightyUI.GetIconForMove(uiHooks) : null;
                // Adopting only when detached means repeat visits do not attach the elements
                // twice.
                if(infoText.Mama == null)
                {
                    safeAreaContainer.Adopt(infoText);
                }
                if(infoMoveIcon.Mama == null)
                {
                    safeAreaContainer.Adopt(infoMoveIcon);
                }
                infoText.ResizeToText(true, false);
                FloatRectangle resizedBounds = infoText.LocalBounds;
                Vector2 focusCenter = GetFocusArea().Center;
                // The horizontal centre of the focus area, in the safe area's local coordinates.
                float centerX = infoText.Mama.ScreenToLocal(focusCenter).X;
                FloatRectangle expandedBounds = resizedBounds;
                float moveMargin = 0.1f;
                // The text rectangle is widened by a 0.1 margin on its left, the widened box is
                // centred on the focus area, and the margin is then taken back off the text. For
                // text 0.4 wide centred at 0.55, the box runs from 0.3 to 0.8 and the text from
                // 0.4 to 0.8.
                expandedBounds.corner0.X -= moveMargin;
                expandedBounds.CenterAtX(centerX);
                resizedBounds = expandedBounds;
                resizedBounds.corner0.X += moveMargin;
                infoText.LocalBounds = resizedBounds;
                infoText.localLayer = 0.45f;

                FloatRectangle moveIconBounds = expandedBounds; // placed in the margin left of the text
                moveIconBounds.corner0 = moveIconBounds.corner0 + new Vector2(0, moveMargin * 0.25f);
                // The icon is a 0.1 square whose top sits a quarter of the margin below the text's
                // top.
                moveIconBounds.corner1 = moveIconBounds.corner0 + new Vector2(moveMargin, moveMargin);
                infoMoveIcon.localLayer = 0.4f;
                infoMoveIcon.LocalBounds = moveIconBounds;
            }
            else
            {
                infoText.text = "";
                infoMoveIcon.image = null;
                if(infoText.Mama != null)
                {
                    infoText.Mama.Disown(infoText);
                }
                if(infoMoveIcon.Mama != null)
                {
                    infoMoveIcon.Mama.Disown(infoMoveIcon);
                }
            }
            // The command list is rebuilt only on a real page change or when forced, but the
            // portrait is refreshed on every call.
            if(page != commandPage)
            {
                commandPage = page;
                RefreshCommandList();
            }
            else if(forceRefresh)
            {
                RefreshCommandList();
            }
            RefreshPortrait();
        }
        #endregion

        #region Garden specific menu stuff
        /// <summary>
        /// Inventory buttons send their clicks to OnClickInInventory with the given context. The
        /// icon is the button's only child, and UpdateMouseOverIcon relies on this when it takes
        /// the first child as the image to enlarge.
        /// </summary>
        public static GUIButton CreateInventoryButton(object contextObject, out GUIImage iconImage)
        {
            GUIButton newButton = new GUIButton("", OnClickInInventory, contextObject, null);
            newButton.panelArt = null;
                                         
            iconImage = new GUIImage();
            iconImage.centerX = true;
            iconImage.centerY = true;
            iconImage.resizeToFit = true;
            iconImage.maintainAspectRatio = true;
            iconImage.IsSolid = true;
            newButton.Adopt(iconImage);
            return newButton;
        }

        /// <summary>
        /// Rebuilds the row with the watering can first, then every flower that has been acquired
        /// and is not buried, setting each icon to the flower's current image.
        /// </summary>
        public static void RefreshInventoryList()
        {
            inventoryList.ForceDisownAll();
            // rebuild of the inventoryList list
            inventoryList.Adopt(waterCanButt);
            foreach(GardenFlower flower in TheGarden.allFlowers)
            {
                if(flower.status != GardenFlower.Status.Unaquired && !flower.isBuried)
                {
                    flower.inventoryButtonIcon.image = flower.CurrentImage;
                    inventoryList.Adopt(flower.inventoryButton);
                }
            }
        }

        /// <summary>
        /// pass if it's selected as the parameter, icon selected fits over the button, icon not selected lifts up off the button a bit
        /// </summary>
        static void UpdateInventoryIcon(bool isSelected, GUIImage icon)
        {
            // An icon moves one unit in half a second: at 0.1 seconds per frame the step is 0.2.
            float step = Game.FrameDeltaTime / 0.5f; // such that it takes half a second to rise or sink into place over the corresponding button
            FloatRectangle selectedBounds = icon.LocalBounds;
            float top = selectedBounds.corner0.Y;
            // Selected icons move toward a top of -1, a full height above the button; unselected
            // icons move toward 0, resting on it. The height stays at 1 throughout.
            int yShiftMagnitude = isSelected ? -1 : 1;
            // The value is clamped to -1 to 0, so a selected icon at -0.9 stops at -1 rather than
            // going to -1.1.
            float newValue = TheMath.Limit(top + step * yShiftMagnitude, -1, 0);
            // Bounds are written only when the top actually moved, so icons at rest are left
            // untouched.
            bool hasChanged = Math.Abs(top - newValue) > float.Epsilon;
            if(hasChanged)
            {
                selectedBounds.corner0.Y = newValue;
                selectedBounds.corner1.Y = newValue + 1;
                icon.LocalBounds = selectedBounds;
            }
        }

        static void UpdateInventoryList()
        {
            // The can icon is raised while the Watering page is active; flower icons move only
            // while their flower is unplanted.
            UpdateInventoryIcon(commandPage == CommandPage.Watering, waterCanIcon);

            foreach(GardenFlower flower in TheGarden.allFlowers)
            {
                if(!flower.IsPlanted)
                {
                    UpdateInventoryIcon(flower == TheGarden.selectedFlower, flower.inventoryButtonIcon);
                }
            }
        }

        /// <summary>
        /// idempotent method, at any rate
        /// </summary>
        public static void ClearMouseOverIcon()
        {
            // stop rendering it, if it's already there
            if(mouseOverIcon.Mama != null)
            {
                mouseOverIcon.Mama.Disown(mouseOverIcon);
            }
            mouseOverIcon.image = null;
            // show what it was based on again
            if(mouseOverIconSource != null)
            {
                // Restoring the source image and forgetting the source means a second call finds
                // nothing to undo.
                mouseOverIconSource.hideImage = false;
                mouseOverIconSource = null;
            }
        }

        /// <summary>
        /// Rebuilt from scratch every frame: the icon is cleared, then set again only if the mouse
        /// is over an inventory button whose first child is an image with a picture.
        /// </summary>
        public static void UpdateMouseOverIcon()
        {
            // clear it before updating it, so the clearing it is idempotent
            ClearMouseOverIcon();
            // Finds the first button over which the mouse, or one of its children, lies.
            GUIElement mouseOverInventory = inventoryList.Babies.FirstOrDefault(el => { return el.IsMouseOver || el.IsMouseOverDescendant; });
            if(mouseOverInventory != null)
            {
                GUIImage icon = mouseOverInventory.BabyCount > 0 ? mouseOverInventory.Babies.FirstOrDefault() as GUIImage : null;
                if(icon != null && icon.image != null)
                {
                    mouseOverIconSource = icon;
                    mouseOverIcon.image = icon.image;

                    // The icon's screen rectangle becomes viewport fractions. On a 1920 by 1080
                    // viewport at the origin, 1800 to 1850 by 1000 to 1050 becomes about 0.938 to
                    // 0.964 by 0.926 to 0.972, which is then doubled about its centre.
                    FloatRectangle moveIconOut = icon.ComputeBounds();
                    FloatRectangle screenRect = TheGraphics.ViewportBounds.ToFloatRectangle();
                    moveIconOut.corner0 = moveIconOut.corner0 - screenRect.corner0;
                    moveIconOut.corner0.X /= screenRect.Width;
                    moveIconOut.corner0.Y /= screenRect.Height;
                    moveIconOut.corner1 = moveIconOut.corner1 - screenRect.corner0;
                    moveIconOut.corner1.X /= screenRect.Width;
                    moveIconOut.corner1.Y /= screenRect.Height;
                    moveIconOut.ScaleFromCenter(2);
                    mouseOverIcon.LocalBounds = moveIconOut;
                    mouseOverIcon.localLayer = 0.99f; // above GUI all but tooltip text, maybe
                    theUI.Adopt(mouseOverIcon);
                    
                    // The source icon is hidden while its enlarged copy is shown; the next
                    // ClearMouseOverIcon restores it.
                    icon.hideImage = true;
                    // The watering can is recognised by reference to the waterCan token. Other
                    // buttons are expected to carry a flower, and any other context gets an empty
                    // label.
                    if(mouseOverInventory.Context == waterCan)
                    {
                        mouseOverIconLabel.text = "Watering Can";
                    }
                    else
                    {
                        GardenFlower flower = mouseOverInventory.Context as GardenFlower;
                        mouseOverIconLabel.text = flower != null ? flower.InventoryName : "";
                    }
                }
            }
        }
    #endregion

    #region Other
    /// <summary>
    /// Returns the garden area not covered by the interface: from the braid's right edge to the
    /// right side of the viewport, between the bottom of the top strip and the top of the bottom
    /// strip. theUI ignores clicks outside it, and the Info text is centred in it.
    /// </summary>
    public static FloatRectangle GetFocusArea()
    {
        FloatRectangle retRect = TheGraphics.ViewportBounds.ToFloatRectangle();
        retRect.corner0.X = braidImage.ComputeBounds().Right;
        retRect.corner0.Y = topFadeImage.ComputeBounds().Bottom;
        retRect.corner1.Y = bottomFadeImage.ComputeBounds().Top;
        return retRect;
    }
    #endregion

    #region UI Event handlers
    /// <summary>
    /// Handles a click inside the focus area according to the page: Info ignores it, Watering
    /// waters a flower or starts the can, and Main plants or selects.
    /// </summary>
    public static void OnClickGarden()
    {
        switch(commandPage)
        {
            case CommandPage.Info:
                break;

            case CommandPage.Watering:
                // A hovered flower that is not shaking is watered directly. Otherwise a new can
                // animation starts at the clicked world point, but only once the previous one has
                // finished.
                if(TheGarden.mouseOverFlower != null && !TheGarden.mouseOverFlower.IsShaking)
                {
                    TheGarden.WaterFlower(TheGarden.mouseOverFlower);
                }
                else if(TheGarden.waterCanProgressRemaining <= float.Epsilon)
                {
                    TheGarden.waterCanProgressRemaining = 1.0f;
                    TheGarden.waterCanWorldPosition = Camera.PixelToWorld(Mouse.pos, 0).GetXy();
                }
                break;

            case CommandPage.Main:
                // Planting needs a plantable selected flower and no flower under the mouse;
                // success rebuilds the inventory and the Main page.
                if(TheGarden.CanPlant(TheGarden.selectedFlower) && TheGarden.mouseOverFlower == null)
                {
                    IntVector2 hexCoords = FightyUI.GetMouseHex(0).GetXy();
                    bool isValid = TheGarden.PlantFlower(TheGarden.selectedFlower, hexCoords);
                    if(isValid)
                    {
                        RefreshInventoryList();
                        GotoPage(CommandPage.Main, true);
                    }
                }
                else
                {
                    // Otherwise the hovered flower is selected, or null is passed when nothing is
                    // hovered.
                    TheGarden.SelectFlower(TheGarden.mouseOverFlower);
                }
                break;

            default:
                break;
        }
    }
    /// <summary>
    /// Clicking the can clears the selection and toggles between Watering and Main. Clicking a
    /// flower toggles its selection, and both branches return to Main.
    /// </summary>
    public static void OnClickInInventory(ButtonInternal b)
    {
        if(b.context == waterCan)
        {
            TheGarden.SelectFlower(null);
            if(commandPage == CommandPage.Watering)
            {
                GotoPage(CommandPage.Main);
            }
            else
            {
                GotoPage(CommandPage.Watering);
            }
        }
        else if(b.context is GardenFlower flower)
        {
            if(TheGarden.selectedFlower == flower)
            {
                TheGarden.SelectFlower(null);
                GotoPage(CommandPage.Main);
            }
            else
            {
                TheGarden.SelectFlower(flower);
                GotoPage(CommandPage.Main);
            }
        }
    }
    /// <summary>
    /// The selection is cleared before the confirm page opens, so the portrait shows the garden.
    /// </summary>
    public static void OnClickQuit(ButtonInternal b)
    {
        TheGarden.SelectFlower(null);
        GotoPage(CommandPage.ConfirmQuit);
    }
    /// <summary>
    /// Leaving the garden is handed over to GardenGameState.
    /// </summary>
    public static void OnClickConfirmQuit(ButtonInternal b)
    {
        GardenGameState.Stop();
    }
    public static void OnClickInfo(ButtonInternal b)
    {
        GotoPage(CommandPage.Info);
    }
    public static void OnClickBack(ButtonInternal b)
    {
        GotoPage(CommandPage.Main);
    }
    /// <summary>
    /// Weeds are removed at once, without confirmation; other plants go through the ConfirmPullUp
    /// page. With nothing selected, the Main page is simply rebuilt.
    /// </summary>
    public static void OnClickPullUp(ButtonInternal b)
    {
        if(TheGarden.selectedFlower != null)
        {
            if(TheGarden.selectedFlower.IsWeed)
            {
                TheGarden.PullUp(TheGarden.selectedFlower);
            }
            else
            {
                GotoPage(CommandPage.ConfirmPullUp);
            }
        }
        else
        {
            GotoPage(CommandPage.Main, true);
        }
    }

    /// <summary>
    /// The page changes from ConfirmPullUp to Main, so the command list is rebuilt without needing
    /// to force it.
    /// </summary>
    public static void OnClickConfirmPullUp(ButtonInternal b)
    {
        TheGarden.PullUp(TheGarden.selectedFlower);
        GotoPage(CommandPage.Main);
    }
    public static void OnClickPlant(ButtonInternal b)
    {
    }
    /// <summary>
    /// Acts on the selected flower, not the hovered one.
    /// </summary>
    public static void OnClickWaterFlower(ButtonInternal b)
    {
        TheGarden.WaterFlower(TheGarden.selectedFlower);
    }
    #endregion // UI Event handlers
}
}
