/*
 * Reads and writes a flat key=value config file as a string dictionary. Load lowercases keys and
 * values, skips blank lines and lines starting with '[', ';' or '#', and returns an empty
 * dictionary when the file can't be read. Save writes each pair as "key = value", which Load's
 * trimming reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clunky
{
	public static class IniFiley
	{
		public static Dictionary<string, string> Load( string location )
		{
			var matches = new Dictionary<string, string>();

			string[] lines = null;
			try
			{
				lines = System.IO.File.ReadAllLines( location );
			}
			catch ( Exception )
			{
			}
			if ( lines == null )
			{
				//	No file (that's OK)
				return matches;
			}

			int lineNumber = 0;

			foreach ( string rawLine in lines )
			{
				lineNumber++;

				string trimmedLine = rawLine.TrimStart();//	ignore leading whitespace
				if ( trimmedLine.Length > 0 )
				{
					char firstChar = trimmedLine[0];
					//	ignore lines that start with square braces, semicolon, or hash.
					if ( firstChar != '[' && firstChar != ';' && firstChar != '#' )
					{
						// A limit of 2 splits only at the first '=', so "a=b=c" gives key "a" and
						// value "b=c".
						string[] keyAndValue = trimmedLine.Split( new char[] { '=' }, 2 );
						if ( keyAndValue.Length == 2 )
						{
							string key = keyAndValue[ 0 ].TrimEnd().ToLower();
							string value = keyAndValue[ 1 ].Trim().ToLower();//	trim any whitespace from the start or end of these strings

							// A pair with an empty key or value, such as "a=", is dropped without
							// any popup.
							if ( key.Length > 0 && value.Length > 0 )
							{
								if ( matches.ContainsKey( key ) )
								{
									Popup.OhShit( "Error in " + location + "\nThe key \"" + key + "\" is used more than once" );
								}
								// After the duplicate popup, the later value replaces the earlier
								// one.
								matches[ key ] = value;
							}
						}
						else
						{
							Popup.OhShit( "Error in " + location + "\nMissing an = symbol at line " + lineNumber );
						}
					}
				}
			}

			return matches;
		}

		public static void Save( string location, Dictionary<string, string> pairs )
		{
			// With no pairs it returns before writing, so an existing file is left as it was.
			if ( pairs.Count() <= 0 )
				return;

			List<string> allLines = new List<string>();
			foreach ( var pair in pairs )
			{
				allLines.Add( pair.Key + " = " + pair.Value );
			}

			try
			{
				System.IO.File.WriteAllLines( location, allLines.ToArray() );
			}
			catch ( Exception )
			{
				Popup.OhShit( "Failed to save " + location );
			}
		}
	}
}
