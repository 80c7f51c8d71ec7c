/*
 * Holds an XNA effect and sets its named parameters from engine types, converting vectors and
 * textures to their XNA forms first. FromXnaEffect is the only way to build one and returns null
 * when given a null effect, so callers must check the result.
 */
using XnaEffect = Microsoft.Xna.Framework.Graphics.Effect;

namespace Clunky
{
    public class Shader
    {
        XnaEffect xnaEffect;
        public XnaEffect XnaEffect
        {
            get
            {
                return xnaEffect;
            }
        }

        private Shader() { }

        public static Shader FromXnaEffect(XnaEffect e)
        {
            if (e != null)
            {
                return new Shader() { xnaEffect = e };
            }
            return null;
        }

        /// <summary>
        /// Frees the underlying XNA effect; the wrapper must not be used afterwards.
        /// </summary>
        public void Dispose()
        { 
            xnaEffect.Dispose();
        }

        /// <summary>
        /// Each setter looks the name up in the effect's parameter collection on every call; it
        /// must match a parameter the effect declares.
        /// </summary>
        public void SetBoolParameter(string name, bool value)
        {
            xnaEffect.Parameters[name].SetValue(value);
        }

        public void SetFloatParameter(string name, float value)
        {
            xnaEffect.Parameters[name].SetValue(value);
        }

        public void SetVector2Parameter(string name, Vector2 value)
        {
            xnaEffect.Parameters[name].SetValue(value.ToXnaVector2());
        }

        public void SetVector3Parameter(string name, Vector3 value)
        {
            xnaEffect.Parameters[name].SetValue(value.ToXnaVector3());
        }

        public void SetTextureParameter(string name, Texture2D value)
        {
            xnaEffect.Parameters[name].SetValue(value.XnaTexture2D);
        }

        public void SetMatrixParameterToIdentity(string name)
        {
            xnaEffect.Parameters[name].SetValue(Microsoft.Xna.Framework.Matrix.Identity);
        }
    }
}
