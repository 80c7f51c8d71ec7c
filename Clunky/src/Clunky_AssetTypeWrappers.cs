/*
 * Loads XNA content and wraps each asset in a Clunky type that keeps the XNA object in a private
 * field and exposes it through a property. Textures, sound effects and songs are read through
 * SharedContentManager, while fonts and shaders come straight from the running game's
 * ContentManager. Each loaded object then passes through a From* factory; the factories shown here
 * turn a null XNA object into a null wrapper. The Unload methods dispose the wrapped object and
 * clear the reference, so afterwards Duration on a sound or song reads 0.
 */
#region Using Directives

using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

namespace Clunky
{
    /// <summary>
    /// Load Assets
    /// </summary>
    public static class AssetStorage
    {
        public static Stream OpenStream( string filename )
        {
            // TitleContainer resolves the name relative to the game's title location, not the
            // process working directory.
            return TitleContainer.OpenStream( filename );
        }


        public static Texture2D LoadTexture2D( string name )
        {
            // Goes through SharedContentManager, unlike fonts and shaders, which use the game's
            // own ContentManager.
            Microsoft.Xna.Framework.Graphics.Texture2D xnaTexture = SharedContentManager.ReadSharedAsset<Microsoft.Xna.Framework.Graphics.Texture2D>(name);

            return Texture2D.FromXnaTexture2D( xnaTexture );
        }


        /// <summary>
        /// Expects a wrapper that still holds its XNA texture; after the call the wrapper holds
        /// null.
        /// </summary>
        public static void UnloadTexture2D( Texture2D texture )
        {
            texture.XnaTexture2D.Dispose();
            // Clearing the reference leaves the wrapper visibly unloaded instead of pointing at a
            // disposed object.
            texture.XnaTexture2D = null;
        }


        public static SoundEffect LoadSoundEffect( string name )
        {
            Microsoft.Xna.Framework.Audio.SoundEffect xnaSfx = SharedContentManager.ReadSharedAsset<Microsoft.Xna.Framework.Audio.SoundEffect>(name);

            // A null XNA sound yields a null wrapper, so callers must check the result.
            return SoundEffect.FromXnaSoundEffect( xnaSfx );
        }


        public static void UnloadSoundEffect( SoundEffect sfx )
        {
            sfx.XnaSoundEffect.Dispose();
            // With the field null, Duration reports 0 rather than reading a disposed sound.
            sfx.XnaSoundEffect = null;
        }


        public static Song LoadSong( string name )
        {
            Microsoft.Xna.Framework.Media.Song xnaSong = SharedContentManager.ReadSharedAsset<Microsoft.Xna.Framework.Media.Song>(name);

            // A null XNA song yields a null wrapper.
            return Song.FromXnaSong( xnaSong );
        }


        public static void UnloadSong( Song song )
        {
            song.XnaSong.Dispose();
            song.XnaSong = null;
        }

        public static SpriteFont LoadSpriteFont( string name )
        {
            // Depends on Game.gameInstance already existing, since the game's ContentManager is
            // reached through it.
            Microsoft.Xna.Framework.Graphics.SpriteFont xnaFont = Game.gameInstance.XnaGame.Content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>( name );

            return SpriteFont.FromXnaSpriteFont( xnaFont );
        }

        public static Shader LoadShader( string name )
        {
            // The XNA Effect is loaded from the game's ContentManager and wrapped as a Clunky
            // Shader.
            Microsoft.Xna.Framework.Graphics.Effect xnaEffect = Game.gameInstance.XnaGame.Content.Load<Microsoft.Xna.Framework.Graphics.Effect>( name );

            return Shader.FromXnaEffect( xnaEffect );
        }
    }

    /// <summary>
	/// Wrapper for XNA's XnaSoundEffect type
	/// </summary>
	public class SoundEffect
	{
		// CLASS MEMBERS:

		private Microsoft.Xna.Framework.Audio.SoundEffect xnaSoundEffect;
        /// <summary>
        /// sfx master volume from 0 to 1
        /// </summary>
        public static float MasterVolume
        {
            get
            {
                // The same bounds are applied on get and set, so the value read back always lies
                // between 0 and 1 as passed through TheMath.Limit.
                return TheMath.Limit( Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume, 0.0f, 1.0f );

            }
            set
            {
                // Writes the process-wide XNA master volume, so every sound effect is affected,
                // not just this wrapper's.
                Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume = TheMath.Limit( value, 0.0f, 1.0f );
            }
        }


		// CLASS METHODS:

		/// <summary>
		/// 
		/// </summary>
		public static SoundEffect FromXnaSoundEffect( Microsoft.Xna.Framework.Audio.SoundEffect effect )
		{
			// The null check lets the Load methods pass a failed XNA load straight through as
			// null.
			if( effect != null )
			{
				SoundEffect sfx = new SoundEffect();
				sfx.xnaSoundEffect = effect;
				return sfx;
			}

			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		public Microsoft.Xna.Framework.Audio.SoundEffect XnaSoundEffect
		{
			get{ return xnaSoundEffect; }
			set{ xnaSoundEffect = value; }
		}
		
		/// <summary>
		///		n seconds
		/// </summary>
		public float Duration
		{
			get
			{				
				// An unloaded or never-set sound reports 0 seconds instead of throwing.
				if( xnaSoundEffect == null )
					return 0;
				
				// The XNA TimeSpan is narrowed to float seconds, so a 1.5 second clip returns
				// 1.5f.
				return (float)xnaSoundEffect.Duration.TotalSeconds;				
			}
		}

		/// <summary>
		///	Constructor
		/// </summary>
		public SoundEffect()
		{

		}	

	}

    /// <summary>
	///	Wrapper for XNA's SoundEffectInstance type
	/// </summary>
	public class SoundEffectInstance
	{
		// CLASS MEMBERS:

		private Microsoft.Xna.Framework.Audio.SoundEffectInstance xnaInstance;
        /// <summary>
        /// clunkified soundeffectcontent ref, must be handled by external code
        /// </summary>
        public SoundEffectContent contentRef;

		// CLASS METHODS:

		/// <summary>
		/// 
		/// </summary>
		public static SoundEffectInstance FromXnaInstance( Microsoft.Xna.Framework.Audio.SoundEffectInstance inst )
		{
			// A null XNA instance gives a null wrapper, matching the other From* factories.
			if( inst != null )
			{
				SoundEffectInstance sfxInst = new SoundEffectInstance();
				sfxInst.xnaInstance = inst;
				return sfxInst;
			}

			return null;
		}

		public bool IsLooped
		{
			get { return xnaInstance.IsLooped; }
			set { xnaInstance.IsLooped = value; }
		}
		public float Volume
		{
			get { return xnaInstance.Volume; }
			set { xnaInstance.Volume = value; }
		}
		public float Pitch
		{
			get { return xnaInstance.Pitch; }
			set { xnaInstance.Pitch = value; }
		}
		public float Pan
		{
			get { return xnaInstance.Pan; }
			set { xnaInstance.Pan = value; }
		}

		public SoundState State
		{
			get{ return xnaInstance.State; }
		}

		public void Play()
		{
			xnaInstance.Play();
		}
		public void Stop()
		{
			xnaInstance.Stop();
		}
		public void StopWithOutro()
		{
            // Stop(false) asks XNA for a non-immediate stop, so the sound can play out its release
            // instead of being cut off as Stop() does.
            xnaInstance.Stop( false );
		}
		public void Pause()
		{
			xnaInstance.Pause();
		}
		public void Resume()
		{
			xnaInstance.Resume();
		}
		public void Dispose()
		{
			// The null check plus clearing the field lets Dispose be called more than once.
			if( xnaInstance != null )	
			{
				xnaInstance.Dispose();
                xnaInstance = null;
			}
		}

		public Microsoft.Xna.Framework.Audio.SoundEffectInstance XnaInstance
		{
			get{ return xnaInstance; }
			set{ xnaInstance = value; }
		}

		/// <summary>
		///	Constructor
		/// </summary>
		public SoundEffectInstance()
		{

		}

	}

    /// <summary>
	/// Wrapper for XNA's XnaSong type
	/// </summary>
	public class Song
	{
		// CLASS MEMBERS:

		private Microsoft.Xna.Framework.Media.Song xnaSong; // :(

        // CLASS METHODS:

		/// <summary>
		/// 
		/// </summary>
		public static Song FromXnaSong( Microsoft.Xna.Framework.Media.Song s )
		{
            if( s != null )
			{
                Song song = new Song();
                song.xnaSong = s;
				return song;
			}

			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		public Microsoft.Xna.Framework.Media.Song XnaSong
		{
			get{ return xnaSong; }
			set{ xnaSong = value; }
		}


		/// <summary>
		///		n seconds
		/// </summary>
		public float Duration
		{
			get
			{				
				// Mirrors SoundEffect.Duration: an unloaded song reports 0 seconds.
				if( xnaSong == null )
					return 0;
				
				return (float)xnaSong.Duration.TotalSeconds;				
			}
		}


		/// <summary>
		///	Constructor
		/// </summary>
		public Song()
		{

		}

	}
}
