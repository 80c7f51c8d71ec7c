/*
 * Spawn templates track the animations and sounds they take from AnimDepot and SoundEffectDepot so
 * those can be handed back. Directional animation sets are registered once; AcquireAssets and
 * ReleaseAssets then walk them, filling and clearing each entry's animation and keyframe sounds
 * and mirroring them in the acquisition lists. DelayAssetRelease takes references to everything
 * tracked through the depots' Set...Ref calls, and ProcessDelayedAssetRelease releases those
 * references later. NonPlayerDudeTemplate builds a Dude from its sit, stand and walk sets and
 * passes it to AI.SpawnNonPlayerDude.
 */
using System.Collections.Generic;

namespace Clunky
{
    public abstract class SpawnTemplate
    {
        public string templateID;
        public string name; // not localized currently

        public abstract Thing Spawn(SpawnPoint spawnPoint);

        // common assets
        public List<Animation> animAcquisitions = new List<Animation>();
        private List<Animation> animsPendingRelease = new List<Animation>();
        public List<Locomotion.DirectionalAnim[]> directionalAnimSets = new List<Locomotion.DirectionalAnim[]>();

        private List<SoundEffectContent> soundAcquisitions = new List<SoundEffectContent>();
        private List<SoundEffectContent> soundsPendingRelease = new List<SoundEffectContent>();

        public static bool IsLoadingMap(string mapName)
        {
            // && binds tighter than ||, so this is true when the pending async request names this
            // map, or when no request is pending and the map is already loaded.
            return AsyncLoad.MapLoadRequest == mapName || AsyncLoad.MapLoadRequest == null && Map.IsLoaded(mapName);
        }

        public virtual bool ShouldSpawn { get { return true; } }

        public virtual void AcquireAssets()
        {
            foreach (var animSet in directionalAnimSets)
                AcquireDirectionalAnimSet(animSet);
        }
        public virtual void ReleaseAssets()
        {
            foreach (var animSet in directionalAnimSets)
                ReleaseDirectionalAnimSet(animSet);
        }
        /// <summary>
        /// Only empties the tracking lists; no depot release call is made here.
        /// </summary>
        public void EnsureAllAssetsReleased()
        {
            animAcquisitions.Clear();
            soundAcquisitions.Clear();
        }
        public void DelayAssetRelease()
        {
            // An asset that is already pending is skipped, so repeated calls before processing
            // queue each asset once.
            foreach (var anim in animAcquisitions)
                if (anim != null && !animsPendingRelease.Contains(anim))
                {
                    Animation temp = null;
                    AnimDepot.SetAnimRef(ref temp, anim);
                    animsPendingRelease.Add(temp);
                }

            foreach (var sound in soundAcquisitions)
                if (sound != null && !soundsPendingRelease.Contains(sound))
                {
                    SoundEffectContent temp = null;
                    SoundEffectDepot.SetSoundRef(ref temp, sound);
                    soundsPendingRelease.Add(temp);
                }
        }
        public void ProcessDelayedAssetRelease()
        {
            // Entries are copied to a local because a list element cannot be passed by ref;
            // clearing the list afterwards means each queued reference is released once.
            for (int i = 0; i < animsPendingRelease.Count; i++)
            {
                Animation temp = animsPendingRelease[i];
                AnimDepot.ReleaseAnim(ref temp);
            }
            animsPendingRelease.Clear();

            for (int i = 0; i < soundsPendingRelease.Count; i++)
            {
                SoundEffectContent temp = soundsPendingRelease[i];
                SoundEffectDepot.ReleaseSound(ref temp);
            }
            soundsPendingRelease.Clear();
        }

        public void AddDirectionalAnimationAssetRequirements(Locomotion.DirectionalAnim[] animSet)
        {
            // Deduplicates by array reference, so registering the same array twice still acquires
            // and releases it once per AcquireAssets or ReleaseAssets call.
            if (!directionalAnimSets.Contains(animSet))
                directionalAnimSets.Add(animSet);
        }

        public void AcquireDirectionalAnimSet(Locomotion.DirectionalAnim[] animSet)
        {
            // Each element is copied out, changed through ref and written back, so the array ends
            // up holding the filled-in animation and sounds.
            for (int i = 0; i < animSet.Length; i++) {
                Locomotion.DirectionalAnim dirAnim = animSet[i];
                Acquire(ref dirAnim);
                animSet[i] = dirAnim;
            }
        }
        public void ReleaseDirectionalAnimSet(Locomotion.DirectionalAnim[] animSet)
        {
            for (int i = 0; i < animSet.Length; i++) {
                Locomotion.DirectionalAnim dirAnim = animSet[i];
                Release(ref dirAnim);
                animSet[i] = dirAnim;
            }
        }

        public void Acquire(ref Locomotion.DirectionalAnim dirAnim)
        {
            // Entries that already hold an animation are left alone; keyframe sounds are acquired
            // only when the animation itself was obtained, and only for keyframes still lacking a
            // sound.
            if (dirAnim.anim == null)
            {
                dirAnim.anim = AnimDepot.AcquireAnim(dirAnim.animFileLocation);
                if (dirAnim.anim != null)
                {
                    animAcquisitions.Add(dirAnim.anim);

                    if (dirAnim.soundKeyframes != null)
                    {
                        for (int i = 0; i < dirAnim.soundKeyframes.Length; i++)
                        {
                            var kf = dirAnim.soundKeyframes[i];
                            if (kf.sound == null)
                            {
                                Acquire(ref kf.sound, kf.soundLocation);
                                dirAnim.soundKeyframes[i] = kf;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike Acquire, this releases keyframe sounds even when the animation is already null.
        /// </summary>
        public void Release(ref Locomotion.DirectionalAnim dirAnim)
        {
            if (dirAnim.anim != null)
            {
                animAcquisitions.Remove(dirAnim.anim);
                AnimDepot.ReleaseAnim(ref dirAnim.anim);
            }
            if (dirAnim.soundKeyframes != null)
            {
                for (int i = 0; i < dirAnim.soundKeyframes.Length; i++)
                {
                    var kf = dirAnim.soundKeyframes[i];
                    if (kf.sound != null)
                    {
                        Release(ref kf.sound);
                        dirAnim.soundKeyframes[i] = kf;
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing when sound is already set; a null result from the depot is not tracked.
        /// </summary>
        public void Acquire(ref SoundEffectContent sound, string fileLocation)
        {
            if (sound == null)
            {
                sound = SoundEffectDepot.AcquireSound(fileLocation);
                if (sound != null)
                    soundAcquisitions.Add(sound);
            }
        }
        public void Release(ref SoundEffectContent sound)
        {
            if (sound != null)
            {
                // List.Remove drops one matching entry, so an asset tracked twice stays tracked
                // once after a single release.
                soundAcquisitions.Remove(sound);
                SoundEffectDepot.ReleaseSound(ref sound);
            }
        }
    }

    public class NonPlayerDudeTemplate : SpawnTemplate
    {
        public Locomotion.DirectionalAnim[] sitDirectionalAnims;
        public Locomotion.DirectionalAnim[] standDirectionalAnims;
        public Locomotion.DirectionalAnim[] walkDirectionalAnims;
        public RefPointName pendingSpawnPoint;

        /// <summary>
        /// The name doubles as templateID; only the non-null sets are registered for asset
        /// acquisition.
        /// </summary>
        public NonPlayerDudeTemplate(string n, Locomotion.DirectionalAnim[] sit = null, Locomotion.DirectionalAnim[] stand = null, Locomotion.DirectionalAnim[] walk = null)
        {
            name = n;
            templateID = n;
            sitDirectionalAnims = sit;
            standDirectionalAnims = stand;
            walkDirectionalAnims = walk;
            if (sit != null)
                AddDirectionalAnimationAssetRequirements(sit);
            if (stand != null)
                AddDirectionalAnimationAssetRequirements(stand);
            if (walk != null)
                AddDirectionalAnimationAssetRequirements(walk);
        }

        public virtual void SetupForSpawn(Dude dude)
        {
            // apply extra settings defined by subclass
        }

        public virtual Dude NewDude()
        {
            return new Dude(); // can be overrided e.g. by npcs that have custom Update steps
        }

        public override Thing Spawn(SpawnPoint spawnPoint)
        {
            Dude dude = NewDude();
            dude.name = name;
            // With no stand set, the sit set is also used for standing; the sit and move sets are
            // assigned as they are, null included.
            if (standDirectionalAnims != null)
                dude.myWalky.standAnims = standDirectionalAnims;
            else if (sitDirectionalAnims != null)
                dude.myWalky.standAnims = sitDirectionalAnims;
            dude.myWalky.sitAnims = sitDirectionalAnims;
            dude.myWalky.moveAnims = walkDirectionalAnims;
            if (spawnPoint.hasCustomPlane)
                dude.SetCustomDrawPlane(spawnPoint.customPlane, false);
            
            // SetupForSpawn runs before AI.SpawnNonPlayerDude, so subclass settings are already on
            // the dude when it is passed there.
            SetupForSpawn(dude);
            AI.SpawnNonPlayerDude(dude, spawnPoint);

            // pendingSpawnPoint is used once: it is cleared whether or not it resolves, so only
            // the next spawn is teleported.
            if (pendingSpawnPoint != null)
            {
                RefPoint p = pendingSpawnPoint.Resolve();
                if (p != null)
                    dude.TeleportToRefPoint(p);
                pendingSpawnPoint = null;
            }

            return dude;
        }
    }


}
