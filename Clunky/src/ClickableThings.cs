/*
 * Turns script-defined clickable regions into spawnable world things. Define registers a trigger
 * event and a definition under the clickable ID, and SpawnThing places a ClickableThing inside a
 * trigger region's polygon and adds it to the world. The thing then fires the event when the
 * player interacts with it, and reports mouse-over only while the event is enabled.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Clunky
{
	public class ClickableThingDefinition
	{
		public TriggerEvent triggerEvent;
		public string name;
		/// <summary>
		/// Spawn position inside the region bounds, from -1 to 1 on each axis; (0,0) is the centre.
		/// </summary>
		public Vector2 normalizedSpawnPoint = Vector2.Zero;

		public ClickableThingDefinition(TriggerEvent tEvent, string n)
		{
			triggerEvent = tEvent;
			name = n;
		}

		/// <summary>
		/// Keyed by clickable ID; Define overwrites an existing entry.
		/// </summary>
		public static Dictionary<string, ClickableThingDefinition> factory = new Dictionary<string, ClickableThingDefinition>();

		public ClickableThing SpawnThing(TriggerRegion region, MapLayer layer)
		{
			ClickableThing thing = new ClickableThing(this, region);
			FloatRectangle bounds = region.gon.ComputeBoundingRectangle();
			// Maps -1..1 to 0..1 before lerping: X = 0.5 with bounds Left 100 and Right 300 gives
			// t = 0.75 and x = 250.
			Vector2 spawnPos = new Vector2(
				TheMath.Lerp(bounds.Left, bounds.Right, (normalizedSpawnPoint.X + 1) * .5f),
				TheMath.Lerp(bounds.Top, bounds.Bottom, (normalizedSpawnPoint.Y + 1) * .5f)
			);
			SpawnPoint spawn = new SpawnPoint(triggerEvent.eventId, layer, spawnPos);
			thing.OnSpawn(spawn);
			World.EveryInanimateThing.Add(thing);
			return thing;
		}
	}

	public class ClickableThing : Thing
	{
		public ClickableThingDefinition clickableThingDef;
		private TriggerRegion triggerRegion; // Kept here to speed up the mouse over test.

		public static ClickableThingDefinition Define(string clickableName, string clickableID, Script.TriggerScript script)
		{
			// The clickable ID is used both as the event ID and as the factory key. Defining an ID
			// again, as a second start of play does, replaces the earlier one, as AddEvent does.
			TriggerEvent tEvent = new TriggerEvent(clickableID, Script.GetTriggerHandler(script));
			Map.eventDictionary.AddEvent(tEvent);
			ClickableThingDefinition clickableDef = new ClickableThingDefinition(tEvent, clickableName);
			ClickableThingDefinition.factory[clickableID] = clickableDef;
			return clickableDef;
		}

		public ClickableThing(ClickableThingDefinition def, TriggerRegion region)
		{
			clickableThingDef = def;
			triggerRegion = region;
			templateID = def.triggerEvent.eventId;
			name = def.name;
		}

		public override void OnSpawn(SpawnPoint spawnPoint)
		{
			base.OnSpawn(spawnPoint);

			// Registered as an interactable only while spawned; OnDespawn removes it before the
			// base despawn.
			Player.interacties.Add(this);
		}

		public override void OnDespawn()
		{
			Player.interacties.Remove(this);

			base.OnDespawn();
		}

		public override void TryInteract(Player player)
		{
			base.TryInteract(player);
			// Set before firing, so TheLastTriggered already names this region while the event
			// delegate runs.
			TriggerRegion.TheLastTriggered = triggerRegion;
			clickableThingDef.triggerEvent.fireDelegate(triggerRegion, player);
		}

		public override bool TryBreakInteract(Player player)
		{
			base.TryBreakInteract(player);
			// Clickables never report a broken interaction, whatever the base call does.
			return false;
		}

		public override bool TestMouseOver()
		{
			if (!clickableThingDef.triggerEvent.isEnabled) { return false; }
			// The mouse pixel is projected into world space at this thing's layer depth and tested
			// against the region polygon, not against the thing's own bounds.
			return Intersect.PointPolygon(Camera.PixelToWorld(Mouse.pos, this.MapLayer.z).GetXy(), triggerRegion.gon);
		}
	}
}
