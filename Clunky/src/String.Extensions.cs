/*
 * Builds regular-expression text from small pieces and uses it to read values out of strings,
 * along with a few whitespace helpers. An APatternSequence holds an ordered patternList of literal
 * chars, literal strings, number, name and any-text slots and nested sequences, and the slots and
 * nested sequences are also recorded in varList. GetRegEx joins the pieces, and only the slots add
 * capture groups, so after a match group i+1 lines up with the i-th entry of GetFlatVarList.
 * TryParse and TryParseEach hand each captured string to its slot's TryParse, which stores the
 * value in the slot for the GetVar methods to read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Clunky
{
    public static class StringUtil
    {
        // COMMON REGEX PATTERNS

        public static readonly string RegExBegin = @"^";
        public static readonly string RegExEnd = @"$";
        /// <summary>
        /// Optional minus, digits, then an optional fraction that may carry an exponent with a
        /// capital E, so the exponent is only reachable after a fraction. RegExOptional adds only
        /// non-capturing groups, so this pattern adds no captures of its own. It matches "-12.5E-3"
        /// and "7" but not ".5", and because the E is case-sensitive an anchored match of "1.5e3"
        /// fails.
        /// </summary>
        public static readonly string RegExFloat = RegExOptionalSymbol('-') + RegExDigits() + RegExOptional(RegExSymbol('.') + RegExDigits() + RegExOptional(RegExSymbol('E') + RegExOptionalSymbol('-') + RegExDigits()));
        public static readonly string RegExInt = RegExOptionalSymbol('-') + RegExDigits();
        public static readonly string RegExAnyWhitespace = @"\s*";
        public static readonly string RegExAlphaNumeric = @"\w+";
        public static readonly string RegExAlphaNumericWithSpaces = @"[\w+\s*]+";
        public static readonly string RegExAnything = @".*";
        /// <summary>
        /// Appended after a quantifier such as the one in RegExAnything, this makes it lazy, so it
        /// takes as few characters as the rest of the pattern allows.
        /// </summary>
        public static readonly string RegExLazy = @"?";

        //
        // Removing Whitespace
        //

        public static string RemoveAllWhitespace(string s)
        {
            // remove all whitespace
            string result = System.Text.RegularExpressions.Regex.Replace(s, @"\s+", "");
            return result;
        }
        
        public static string RemoveLeadingAndTrailingWhitespace(string text)
        {
            // removes whitespace from beginning and end of string
            return text.Trim();
        }

        public static string CollapseWhitespace(string text)
        {
            // remove leading and trailing whitespace. also convert internal whitespace runs to single spaces.
            string result = text.Trim();
            // Trim runs first so the replacement only sees internal runs; "  a \t b  " becomes "a
            // b".
            result = System.Text.RegularExpressions.Regex.Replace(result, @"\s+", " ");
            return result;
        }

        //
        // Building RegExes
        //

        public static string RegExSymbol(char c)
        {
            // Escapes the character by its code in hex, so the regex treats it literally even when
            // it is a metacharacter; '.' (code 46) becomes \x2E.
            return @"\x" + ((int)c).ToString("X2");
        }

        public static string RegExCapture(string pattern)
        {
            return "(" + pattern + ")";
        }
        
        public static string RegExOptional(string pattern)
        {
            // The group is non-capturing, so making a piece optional does not shift the capture
            // numbering that the sequence parsers rely on.
            return "(?:" + pattern + ")?";
        }

        public static string RegExOptionalSymbol(char c)
        {
            return StringUtil.RegExSymbol(c) + "?";
        }

        public static string RegExDigits()
        {
            return @"\d+";
        }

        public static List<string> RegExCaptureNoWhitespace(string s, string pattern)
        {
            // Stays null when the pattern does not match, so callers can tell a failed match
            // (null) from a match without groups (an empty list).
            List<string> results = null;

            // Whitespace is stripped from the input before matching, so the pattern must not
            // expect any spaces; the match is not anchored and takes the first hit.
            string s2 = StringUtil.RemoveAllWhitespace(s);
            Match match = System.Text.RegularExpressions.Regex.Match(s2, pattern);
            if (match.Success)
            {
                results = new List<string>();
                // Group 0 is the whole match, so the captures start at 1 and keep the pattern's
                // left-to-right order.
                for (int i = 1; i < match.Groups.Count; ++i)
                {
                    results.Add(match.Groups[i].Value);
                }
            }
            return results;
        }

        //
        // Matching Text Pattern
        //

        public abstract class ATextPattern
        {
            /// <summary>
            /// GetRegEx returns this piece's regex text, and GetString returns its text form.
            /// TryParse takes a captured string and stores it as the piece's value, returning false
            /// when it cannot.
            /// </summary>
            public abstract string GetRegEx();
            public abstract string GetString();
            public abstract bool TryParse(string valueText);
        }

        public class APatternSequence : ATextPattern
        {
            /// <summary>
            /// Every piece in match order; GetRegEx and GetString walk this list.
            /// </summary>
            public List<ATextPattern> patternList = new List<ATextPattern>(); 
            /// <summary>
            /// Only the value-bearing pieces, in the order they were added. GetVar and SetVar index
            /// into this list, not into the flattened one.
            /// </summary>
            public List<ATextPattern> varList = new List<ATextPattern>();

            public override string GetRegEx()
            {
                string result = "";
                foreach (ATextPattern p in patternList)
                {
                    // Optional whitespace on both sides of each piece lets "x = 3" and "x=3" match
                    // the same sequence.
                    result += StringUtil.RegExAnyWhitespace;
                    result += p.GetRegEx();
                    result += StringUtil.RegExAnyWhitespace;
                }
                return result;
            }

            public override string GetString()
            {
                string result = "";
                foreach (ATextPattern p in patternList)
                {
                    // Pieces are joined without the whitespace that GetRegEx allows, so the text
                    // form has no spaces between pieces.
                    result += p.GetString();
                }
                return result;
            }

            public List<ATextPattern> GetFlatVarList()
            {
                // Nested sequences are replaced by their own slots, recursively. The resulting
                // order matches the capture groups of the combined regex, because groups are
                // numbered by their opening bracket from left to right.
                List<ATextPattern> patternList = new List<ATextPattern>();
                foreach (ATextPattern p in varList)
                {
                    APatternSequence innerSequence = p as APatternSequence;
                    if (innerSequence != null)
                        patternList.AddRange(innerSequence.GetFlatVarList());
                    else
                        patternList.Add(p);
                }
                return patternList;
            }

            public override bool TryParse(string inputText)
            {
                // Anchored at both ends, so the whole trimmed input must fit the sequence, unlike
                // in TryParseEach.
                string regEx = StringUtil.RegExBegin + this.GetRegEx() + StringUtil.RegExEnd;

                string text = StringUtil.RemoveLeadingAndTrailingWhitespace(inputText);

                var result = System.Text.RegularExpressions.Regex.Match(text, regEx);
                
                var patternList = GetFlatVarList();
                
                // A group count other than the slot count plus one would misalign captures and
                // slots, so the parse is refused. A slot that rejects its text also fails the
                // whole parse, though the slots before it keep the values they already stored.
                if (result.Success && result.Groups.Count == patternList.Count + 1)
                {
                    for (int i = 0; i < patternList.Count; ++i)
                    {
                        if (!patternList.ElementAt(i).TryParse(result.Groups[i+1].Value))
                            return false;
                    }
                    return true;
                }
                return false;
            }

            public delegate void OnParsedMatchDelegate(StringUtil.APatternSequence sequence, int matchStartIndex);
            public void TryParseEach(string inputText, OnParsedMatchDelegate onMatch)
            {
                // Not anchored, so Regex.Matches returns every non-overlapping match found
                // anywhere in the input.
                string regEx = this.GetRegEx();

                var matchCollection = System.Text.RegularExpressions.Regex.Matches(inputText, regEx);

                // All matches share this one set of slot objects, so each match overwrites the
                // values of the previous one. The callback has to read them through the sequence
                // it receives before it returns.
                var patternList = GetFlatVarList();

                foreach (Match result in matchCollection)
                {
                    bool parsed = false;
                    
                    if (result.Success && result.Groups.Count == patternList.Count + 1)
                    {
                        parsed = true;
                        for (int i = 0; i < patternList.Count; ++i)
                        {
                            if (!patternList.ElementAt(i).TryParse(result.Groups[i + 1].Value))
                            {
                                parsed = false;
                                break;
                            }
                        }
                    }

                    if (parsed)
                    {
                        // The callback gets this sequence, whose slots now hold this match's
                        // values, and the position in inputText where the match starts.
                        onMatch(this, result.Index);
                    }
                }
            }

            public void AddSymbol(char c)
            {
                patternList.Add(new StringUtil.APatternChar(c));
            }

            public void AddString(string s)
            {
                // Literal pieces go only into patternList; they capture nothing and take no index
                // in varList.
                patternList.Add(new StringUtil.APatternString(s));
            }

            public void AddVarNumber(float defaultVal)
            {
                StringUtil.APatternNumber p = new StringUtil.APatternNumber(defaultVal);
                varList.Add(p);
                // Slots go into both lists: varList gives them an index for GetVar and SetVar, and
                // patternList gives them their place in the regex.
                patternList.Add(p);
            }

            public void AddVarName(string defaultVal)
            {
                StringUtil.APatternName p = new StringUtil.APatternName(defaultVal);
                varList.Add(p);
                patternList.Add(p);
            }

            public void AddVarAnyText(string defaultVal)
            {
                StringUtil.APatternAnyText p = new StringUtil.APatternAnyText(defaultVal);
                varList.Add(p);
                patternList.Add(p);
            }

            /// <summary>
            /// A nested sequence takes a single varList index, and its own slots are reachable only
            /// through GetFlatVarList or the nested object.
            /// </summary>
            public void AddSequence(APatternSequence subSequence)
            {
                varList.Add(subSequence);
                patternList.Add(subSequence);
            }

            public float GetVarFloat(int index)
            {
                // ElementAt throws when index is outside varList, while a slot of another type
                // yields the default 0.
                StringUtil.APatternNumber p = varList.ElementAt(index) as StringUtil.APatternNumber;
                if (p != null)
                    return p.GetFloat();
                return 0f;
            }

            public int GetVarInt(int index)
            {
                StringUtil.APatternNumber p = varList.ElementAt(index) as StringUtil.APatternNumber;
                if (p != null)
                    return p.GetInt();
                return 0;
            }

            public string GetVarName(int index)
            {
                StringUtil.APatternName p = varList.ElementAt(index) as StringUtil.APatternName;
                if (p != null)
                    return p.GetString();
                return "";
            }

            public string GetVarAnyText(int index)
            {
                StringUtil.APatternAnyText p = varList.ElementAt(index) as StringUtil.APatternAnyText;
                if (p != null)
                    return p.GetString();
                return "";
            }

            public void SetVarNumber(int index, float val)
            {
                StringUtil.APatternNumber p = varList.ElementAt(index) as StringUtil.APatternNumber;
                // Writes the stored value directly; if the slot has another type, nothing changes.
                if (p != null)
                    p.myVal = val;
            }

            public void SetVarName(int index, string val)
            {
                StringUtil.APatternName p = varList.ElementAt(index) as StringUtil.APatternName;
                if (p != null)
                    p.myVal = val;
            }
        }

        public class APatternChar : ATextPattern
        {
            public char myChar;

            public APatternChar(char c) { myChar = c; }
            
            public override string GetRegEx()
            {
                return StringUtil.RegExSymbol(myChar);
            }

            public override string GetString()
            {
                return myChar.ToString();
            }

            public override bool TryParse(string valueText)
            {
                // Literals have no value to store. The Add methods keep them out of varList, so
                // the sequence parsers do not reach this.
                return false;
            }
        }

        public class APatternString : ATextPattern
        {
            public string myString = "";

            public APatternString(string s) { myString = s; }
            
            public override string GetRegEx()
            {
                string result = "";
                foreach (char c in myString)
                {
                    // Each character is escaped on its own, so "a.b" matches only "a.b" and not
                    // "axb".
                    result += StringUtil.RegExSymbol(c);
                }
                return result;
            }

            public override string GetString()
            {
                return myString;
            }

            public override bool TryParse(string valueText)
            {
                return false;
            }
        }

        public class APatternNumber : ATextPattern
        {
            public float myVal;
            
            public APatternNumber() {}
            
            public APatternNumber(float val) { myVal = val; }
            
            public override string GetRegEx()
            {
                // A single capture around the float pattern, which is the only group this slot
                // adds.
                return StringUtil.RegExCapture(StringUtil.RegExFloat);
            }

            public override string GetString()
            {
                // Uses the same culture that TryParse reads with, which keeps the text form and
                // the parsing consistent.
                return myVal.ToString(Game.textParseCulture);
            }

            public override bool TryParse(string valueText)
            {
                float val = 0f;
                // NumberStyles.Float accepts surrounding whitespace, a leading sign, a decimal
                // point and an exponent. On failure myVal keeps its previous value.
                if (float.TryParse(valueText, System.Globalization.NumberStyles.Float, Game.textParseCulture, out val))
                {
                    myVal = val;
                    return true;
                }
                else
                    return false;
            }

            public float GetFloat() { return myVal; }
            
            /// <summary>
            /// Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            /// </summary>
            public int GetInt() { return TheMath.FloatToInt(myVal, FloatToIntConversion.Round); }
        }

        public class APatternName : ATextPattern
        {
            public string myVal = "";
            
            public APatternName() {}

            public APatternName(string val) { myVal = val; }
            
            public override string GetRegEx()
            {
                // One or more word characters in a single capture, so a space ends the name.
                return StringUtil.RegExCapture(StringUtil.RegExAlphaNumeric);
            }

            public override string GetString()
            {
                return myVal;
            }

            public override bool TryParse(string valueText)
            {
                // Ends are trimmed and internal whitespace runs collapse to single spaces; the
                // text is never rejected.
                myVal = StringUtil.CollapseWhitespace(valueText);
                return true;
            }
        }

        public class APatternAnyText : ATextPattern
        {
            public string myVal = "";

            public APatternAnyText() { }

            public APatternAnyText(string val) { myVal = val; }

            public override string GetRegEx()
            {
                // A lazy capture of any characters. In an anchored TryParse it grows until the
                // rest of the pattern and the end fit, but as the last piece of an unanchored
                // TryParseEach it takes the fewest characters that still match. The dot does not
                // match a newline.
                return StringUtil.RegExCapture(StringUtil.RegExAnything + StringUtil.RegExLazy);
            }

            public override string GetString()
            {
                return myVal;
            }

            public override bool TryParse(string valueText)
            {
                myVal = valueText;
                return true;
            }
        }
    }
}
