/*
 * Saves and loads a tag's text as an unchanged string; loading never reports failure, so any text
 * is accepted, empty included.
 */
namespace Clunky
{
    public class StringSaverLoader : DataSaverLoader<string>
    {
        public StringSaverLoader(string name) : base(name)
        {
        }

        protected override bool SaveLoadAsString {get {return true;}}

        protected override string SaveAsString()
        {
            return data;
        }

        protected override XmlLoady.Result LoadFromString(string s)
        {
            data = s;
            return XmlLoady.Result.ShitsOK;
        }
    }
}
