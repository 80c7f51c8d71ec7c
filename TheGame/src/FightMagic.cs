/*
 * Loads and releases the few animations that magic special moves play during a fight, keeping each
 * one in a shared static field. AcquireAssetsForSpecial reads the special's master trigger and
 * runs the one loader for its anim set. Each loader acquires from AnimDepot only the fields that
 * are still null, so repeat calls take no extra references. UnloadAllAssets runs every unloader,
 * and each one skips fields that are null, so it can be called whether or not a set was ever
 * loaded.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Clunky;

namespace TheGame
{
    public static partial class FightMagic
    {
        /// <summary>
        /// The chariot's two animation layers, always acquired together by LoadChariot and released
        /// together by UnloadChariot.
        /// </summary>
        public static Animation chariotLayer0FLAnim;
        public static Animation chariotLayer1FLAnim;

        /// <summary>
        /// The fireball plays in three pieces (start, main, end), and all three are loaded and
        /// released as one group.
        /// </summary>
        public static Animation fireballAnim;
        public static Animation fireballStart;
        public static Animation fireballEnd;

        public static Animation shockwaveAnim;

        public static Animation whirlpoolAnim;

        public static Animation scorchAnim;

        public static Animation heatRayAnim;

        // this function ONLY involves the small handful of animations/images/etc needed to play the special's animation
        // fully loading all the special's data would lead to huge asset thrashing and a needlessly complex dependency graph
        public static void AcquireAssetsForSpecial(SpecialMove special)
        {
            // Only the master trigger's anim set is checked, so one call loads at most one set
            // even if the special has other triggers.
            switch (special.masterTrigger.AnimSet)
            {
                case MagicAnimSet.Fireball:
                    LoadFireball();
                    break;
                case MagicAnimSet.Shockwave:
                    LoadShockwave();
                    break;
                case MagicAnimSet.Scorch:
                    LoadScorch();
                    break;
                case MagicAnimSet.HeatRay:
                    LoadHeatRay();
                    break;
                case MagicAnimSet.Chariot:
                    LoadChariot();
                    break;
                case MagicAnimSet.Whirlpool:
                    LoadWhirlpool();
                    break;
                // An anim set with no case here loads nothing and leaves every field as it was.
                default:
                    break;
            }
        }

        public static void UnloadAllAssets()
        {
            // Each unloader checks its own fields, so this order has no effect on which fields get
            // released.
            UnloadWhirlpool();
            UnloadChariot();
            UnloadHeatRay();
            UnloadScorch();
            UnloadShockwave();
            UnloadFireball();
        }

        public static void LoadChariot()
        {
            // This null check means a second call while the layer is still held does not acquire
            // it again from the depot.
            if (chariotLayer0FLAnim == null)
            {
                chariotLayer0FLAnim = AnimDepot.AcquireAnim("chariot/layer0FLAnim");
            }
            if (chariotLayer1FLAnim == null)
            {
                chariotLayer1FLAnim = AnimDepot.AcquireAnim("chariot/layer1FLAnim");
            }
        }

        public static void UnloadChariot()
        {
            if (chariotLayer0FLAnim != null)
            {
                // The field is passed by ref so ReleaseAnim works on the static field itself, and
                // the null guard keeps a never-loaded layer from reaching the depot.
                AnimDepot.ReleaseAnim(ref chariotLayer0FLAnim);
            }
            if (chariotLayer1FLAnim != null)
            {
                AnimDepot.ReleaseAnim(ref chariotLayer1FLAnim);
            }
        }

        public static void LoadFireball()
        {
            if (fireballAnim == null)
            {
                // The three fireball pieces are acquired in the order main, start, end.
                fireballAnim = AnimDepot.AcquireAnim("Wiggloni/Image/magic/fireball");
            }
            if (fireballStart == null)
            {
                fireballStart = AnimDepot.AcquireAnim("Wiggloni/Image/magic/fireballStart");
            }
            if (fireballEnd == null)
            {
                fireballEnd = AnimDepot.AcquireAnim("Wiggloni/Image/magic/fireballEnd");
            }
        }

        public static void UnloadFireball()
        {
            // The pieces are released in the reverse order of LoadFireball's acquires, end first
            // and main last.
            if (fireballEnd != null)
            {
                AnimDepot.ReleaseAnim(ref fireballEnd);
            }
            if (fireballStart != null)
            {
                AnimDepot.ReleaseAnim(ref fireballStart);
            }
            if (fireballAnim != null)
            {
                AnimDepot.ReleaseAnim(ref fireballAnim);
            }
        }

        public static void LoadShockwave()
        {
            // Same single-animation pattern as Whirlpool, Scorch and HeatRay: acquire only while
            // the field is null.
            if (shockwaveAnim == null)
            {
                shockwaveAnim = AnimDepot.AcquireAnim("Wiggloni/Image/magic/shockwave");
            }
        }

        public static void UnloadShockwave()
        {
            // The guard lets this run safely when Shockwave was never loaded, as UnloadAllAssets
            // expects.
            if (shockwaveAnim != null)
            {
                AnimDepot.ReleaseAnim(ref shockwaveAnim);
            }
        }

        public static void LoadWhirlpool()
        {
            if (whirlpoolAnim == null)
            {
                whirlpoolAnim = AnimDepot.AcquireAnim("Wiggloni/Image/magic/whirlpool");
            }
        }

        public static void UnloadWhirlpool()
        {
            if (whirlpoolAnim != null)
            {
                AnimDepot.ReleaseAnim(ref whirlpoolAnim);
            }
        }

        public static void LoadScorch()
        {
            if (scorchAnim == null)
            {
                scorchAnim = AnimDepot.AcquireAnim("Wiggloni/Image/magic/scorch");
            }
        }

        public static void UnloadScorch()
        {
            if (scorchAnim != null)
            {
                AnimDepot.ReleaseAnim(ref scorchAnim);
            }
        }

        public static void LoadHeatRay()
        {
            if (heatRayAnim == null)
            {
                // The asset path is all lowercase, unlike the field name.
                heatRayAnim = AnimDepot.AcquireAnim("Wiggloni/Image/magic/heatray");
            }
        }

        public static void UnloadHeatRay()
        {
            if (heatRayAnim != null)
            {
                AnimDepot.ReleaseAnim(ref heatRayAnim);
            }
        }
    }
}
