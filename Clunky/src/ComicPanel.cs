/*
 * Groups one comic panel's clips, audio tracks, optional music name and length in seconds, and
 * loads or releases them together. The isLoaded flag makes Load and Unload act only on a change of
 * state, so a second Load before an Unload does nothing.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Clunky {
    public class ComicPanel {

        public List<ComicClip>  clips = new List<ComicClip>();
        public List<ComicAudioTrack> audioTracks = new List<ComicAudioTrack>();
        public float            duration = 1;
        public bool             isLoaded;
        public string           songName;

        public delegate void PanelEventDelegate();
        public PanelEventDelegate onPanelStart;

        public ComicPanel () {
        }
        public ComicPanel ( IEnumerable<ComicClip> c ) {
            this.clips.AddRange(c);
        }
        public ComicPanel ( IEnumerable<ComicClip> c, float seconds ) {
            this.clips.AddRange(c);
            this.duration = seconds;
        }

        public void Load () {
            if ( !isLoaded ) {
                foreach ( var item in clips ) {
                    item.Load();
                }
                foreach ( var track in audioTracks ) {
                    track.Load();
                }
                // The song is optional; a null name skips only this step, and clips and tracks
                // still load.
                if ( songName!=null ) {
                    Sound.LoadNextMusic(songName);
                }
                isLoaded = true;
            }
        }
        public void Unload () {
            if ( isLoaded ) {
                // The flag is cleared before anything is released, and tracks go before clips, the
                // reverse of Load's order.
                isLoaded = false;
                foreach ( var track in audioTracks ) {
                    track.Unload();
                }
                foreach ( var item in clips ) {
                    item.Unload();
                }
            }
        }
    }
}
