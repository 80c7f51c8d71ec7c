/*
 * Saves and loads single values as tag text: the generic class turns data into text with ToString
 * and back with a parse delegate, and the subclasses plug in the matching TryParse for enums,
 * booleans, ints and floats, the last two using Game.textParseCulture.
 */
namespace Clunky
{
    public class DataAsStringSaverLoader<T> : DataSaverLoader<T>
    {
        public delegate bool TryParseDelegate(string s, out T d);

        public TryParseDelegate tryParseDelegate;
		public DataAsStringSaverLoader(string name, TryParseDelegate tpd) : base(name)
		{
			tryParseDelegate = tpd;
		}

        protected override bool SaveLoadAsString {get {return true;}}

        protected override string SaveAsString()
        {
            return data.ToString();
        }

        protected override XmlLoady.Result LoadFromString(string s)
        {
            // The delegate writes straight into data, so on failure data holds whatever it
            // assigned, and ShitsBroke is returned.
            if (!tryParseDelegate(s, out data))
            {
                return XmlLoady.Result.ShitsBroke;
            }
            return XmlLoady.Result.ShitsOK;
        }
	}

    public class EnumSaverLoader<T> : DataAsStringSaverLoader<T> where T : struct
    {
        /// <summary>
        /// This Enum.TryParse overload accepts member names, case-sensitively, and numeric strings.
        /// </summary>
        public EnumSaverLoader(string name) : base(name, System.Enum.TryParse<T>)
        {
        }
    }

    public class BoolSaverLoader : DataAsStringSaverLoader<bool>
    {
        public BoolSaverLoader(string name) : base(name, System.Boolean.TryParse)
        {
            
        }
    }

    public class IntSaverLoader : DataAsStringSaverLoader<int>
    {
        public static bool TryParse(string s, out int result)
        {
            return System.Int32.TryParse(s, System.Globalization.NumberStyles.Integer, Game.textParseCulture, out result);
        }
        public IntSaverLoader(string name) : base(name, TryParse)
        {
        }
    }

    public class FloatSaverLoader : DataAsStringSaverLoader<float>
    {
        public static bool TryParse(string s, out float result)
        {
            return System.Single.TryParse(s, System.Globalization.NumberStyles.Float, Game.textParseCulture, out result);
        }
        public FloatSaverLoader(string name) : base(name, TryParse)
        {
        }
    }
}
