using System;

namespace Clunky
{
    /// <summary>
    /// Represents a group of sound effects that should never play over each other, e.g. you have six different exit sfxs but only one should play at a time.
    /// Note that all of these sfxs should have the same lifetime and therefore must be handled by whatever TheSound sfx you're using.
    /// SFX sets must be free'd manually.
    /// </summary>
    public class SoundEffectSet
    {
        /// <summary>
        /// Default time throttle in seconds. Between this interval, only the highest priority sfx will be played.
        /// </summary>
        public float timeThrottle = 1.0f/30.0f;

        /// <summary>
        /// An element in the sfx set. Each element has its own priority.
        /// </summary>
        public struct Entry
        {
            public SoundEffectContent effect;
            public int priority;
        }

        /// <summary>
        /// Stores data for each sfx in the set.
        /// </summary>
        public Entry[] entries;

        //
        // These pending values are all used by the update step to mask the resolution of conflicting sfx
        //

        /// <summary>
        /// Game time when each of the sfx last played. Used to enforce throttling.
        /// </summary>
        public double lastPlayTime = 0;
        /// <summary>
        /// Time since the last sfx in this set played
        /// </summary>
        public float TimeSinceLastPlay { get { return (float)( Game.CurrentTime - lastPlayTime ); } }
        /// <summary>
        /// A higher priority can win inside the throttle window; equal or lower priority is dropped
        /// until the window has run out.
        /// </summary>
        public int lastPlayPriority = 0;
        public int pendingEntryIndexToPlay = -1;
        public float pendingVolume = 1.0f;
        public float pendingPitch = 0.0f;
        public float pendingPan = 0.0f;


        /// <summary>
        /// The array is kept, not copied, so changes made to it outside show up here.
        /// </summary>
        public SoundEffectSet( Entry[] e )
        {
            entries = e;
        }

        /// <summary>
        /// Play an element at the given index. Must be called before Game.Update step. Unlike SoundEffectSet.Play which uses effect refs,
        /// multiple sfxs with the same content ref will play. Not usually recommended but there are scenarios where you want to do it.
        /// </summary>
        public void PlayByIndex( int entryIndex, float volume = 1.0f, float pitch = 0.0f, float pan = 0.0f )
        {
            // An index out of range, including -1 from a failed lookup in Play, is quietly
            // ignored.
            if( entries != null && entryIndex >= 0 && entryIndex < entries.Length )
            {
                Entry entry = entries[ entryIndex ];

                //
                // only allow a play if it's the highest priority or if enough time has passed since new sfxs were allowed
                //
                if( entry.priority > lastPlayPriority || TimeSinceLastPlay > timeThrottle )
                {
                    // A winning request takes over the pending slot, so within one frame only the
                    // last accepted request plays, and the throttle restarts from now.
                    lastPlayPriority = entry.priority;
                    lastPlayTime = Game.CurrentTime;

                    pendingEntryIndexToPlay = entryIndex;
                    pendingVolume = volume;
                    pendingPitch = pitch;
                    pendingPan = pan;
                }
            }
        }

        /// <summary>
        /// Play a sound effect content ref. Must be called before Game.Update step.
        /// </summary>
        public void Play( SoundEffectContent effect, float volume = 1.0f, float pitch = 0.0f, float pan = 0.0f )
        {
            if( effect != null && entries != null )
            {
                // Matches by reference, so only the first entry holding this effect is ever
                // played; PlayByIndex can reach the later ones.
                int index = System.Array.FindIndex( entries, delegate( Entry e ) { return (object)e.effect == (object)effect; } );
                PlayByIndex( index, volume, pitch, pan );
            }
        }

        /// <summary>
        /// Play a pending sfx. Should be called in Game.Update.
        /// </summary>
        public void Update()
        {
            if( this.pendingEntryIndexToPlay != -1 )
            {
                if( entries != null && pendingEntryIndexToPlay >= 0 && pendingEntryIndexToPlay < entries.Length )
                {
                    Entry entry = entries[ pendingEntryIndexToPlay ];
                    // At most one sound plays per set each update, using the settings of the last
                    // accepted request.
                    Sound.Play( entry.effect, this.pendingVolume, this.pendingPitch, this.pendingPan );
                }

                // The pending slot is reset even when the index was not valid, so a bad request
                // never stays stuck.
                pendingEntryIndexToPlay = -1;
                pendingVolume = 1.0f;
                pendingPitch = 0.0f;
                pendingPan = 0.0f;
            }
        }

        /// <summary>
        /// Free all sfx in the set
        /// </summary>
        public void ReleaseAll()
        {
            // The pending play is cleared first so an Update after the release plays nothing.
            pendingEntryIndexToPlay = -1;

            if( this.entries != null )
            {
                foreach( var entry in entries )
                {
                    if( entry.effect != null )
                    {
                        var ecRef = entry.effect;
                        // Each sound is released through a local copy, so the entries themselves
                        // are not cleared until the whole array is dropped.
                        SoundEffectDepot.ReleaseSound( ref ecRef );
                    }
                }
                entries = null;
            }
        }

    }
}
