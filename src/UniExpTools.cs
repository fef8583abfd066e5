/*
 * Keeps named string variables in caller-owned dictionaries, driven by short text commands; it
 * also tests those variables against conditions, evaluates arithmetic text, measures time gaps and
 * re-localizes a Windows Forms window. Pair text such as "a:1;b:2" is parsed by GetPairs, which
 * the SetVariable and PairTextToDictionary paths reuse. Any value starting with CAL_ is passed to
 * Cal, which tokenizes with SplitExpression and then reduces the tokens one rewrite at a time,
 * checking operands with IsNum. The only instance state is DateTimeFormat, which the string
 * overload of CalTimeDiffInMS reads. SetLanguage changes the calling thread's cultures, and Cal
 * parses and formats numbers in that thread's current culture, so calling SetLanguage can change
 * how later results are written.
 */
using System;
using System.Threading;
using System.Security.Cryptography;
using System.Globalization;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;

namespace UniExpTools
{
    /// <summary>
    /// Apart from DateTimeFormat, the methods work only on their arguments, with SetLanguage also
    /// touching the calling thread and the given form.
    /// </summary>
    public class UniExpTools
    {
        /// <summary>
        /// Parse pattern for CalTimeDiffInMS: seconds and the six-digit fraction are joined by ':'
        /// rather than '.', and ParseExact throws FormatException for text that does not match it
        /// exactly.
        /// </summary>
        public string DateTimeFormat = "yyyy-MM-dd HH:mm:ss:ffffff";
        public UniExpTools()
        {
        }

        /// <summary>
        /// Returns the value of Name in "a:1;b:2" style text, e.g. Name "b" gives "2". Returns ""
        /// when Name is not a name in it. The value ends at the next ';' or at the end of the text.
        /// </summary>
        public string GetValueByNameFromPairsText(string Source, string Name)
        {
            // Name counts only at the very start or right after a ';', so looking up "b" in "ab:1"
            // gives "" instead of matching inside "ab".
            if (Source.IndexOf(Name + ":") != 0 && !Source.Contains(";" + Name + ":")) { return ""; }
            string result = "";
            if (Source.IndexOf(Name + ":") == 0)
            {
                result = Source;
            }
            else
            {
                // Start just past the ';' so that result begins with "Name:" and its first ':' is
                // the one right after Name.
                result = Source.Substring((Source.IndexOf(";" + Name + ":") + 1));
            }
            // For "a:1;b:2" and Name "a", result is the whole text; the value starts at index 2,
            // after the ':' at 1, and runs 3-1-1 = 1 character, giving "1". For Name "b", result
            // is "b:2" with no ';', so everything after the ':' gives "2".
            if (result.Contains(";"))
            {
                result = result.Substring(result.IndexOf(":") + 1, (result.IndexOf(";") - result.IndexOf(":") - 1));
            }
            else
            {
                result = result.Substring(result.IndexOf(":") + 1);
            }
            return result;
        }


        #region 基本功能
        /// <summary>
        /// Adds or overwrites entries in PairsToAdd from pair text and returns false only for a
        /// null dictionary. Both "-&gt;" and ':' separate a name from its value, and both '|' and
        /// ';' separate pairs.
        /// </summary>
        public bool GetPairs(Dictionary<string, string> PairsToAdd, string PairText)
        {
            if (PairsToAdd == null)
            {
                return false;
            }

            // One Replace changes every "->", so this body runs at most once; it is the ";;" step
            // below that really needs the loop.
            while (PairText.Contains("->"))
            {
                PairText = PairText.Replace("->", ":");
            }

            while (PairText.Contains("|"))
            {
                PairText = PairText.Replace('|', ';');
            }

            // Replace works on non-overlapping matches, so ";;;" becomes ";;" after one call;
            // looping removes every empty pair.
            while (PairText.Contains(";;"))
            {
                PairText = PairText.Replace(";;", ";");
            }

            String[] pairs = PairText.Split(';');
            if (pairs.Length <= 0) { return false; }

            for (int i = 0; i < pairs.Length; i++)
            {
                // Pieces without ':' are skipped, including the empty piece after a trailing ';'.
                if (pairs[i].Contains(":"))
                {
                    // Only the first ':' splits, so the value may itself contain ':'. Name and
                    // value are both trimmed.
                    String left = pairs[i].Substring(0, pairs[i].IndexOf(":"));
                    left = left.Trim();
                    String right = pairs[i].Substring(pairs[i].IndexOf(":") + 1);
                    right = right.Trim();
                    // Anything from '[' onward is dropped from the value, so "5[unit]" stores "5".
                    if (right.Contains("["))
                    {
                        right = right.Substring(0, right.IndexOf("["));
                    }
                    // Only these exact spellings are normalized to "Yes"/"No"; mixed forms such as
                    // "yEs" are kept as written.
                    if (right == "yes" || right == "YES") { right = "Yes"; }
                    if (right == "no" || right == "NO") { right = "No"; }
                    // "CAL_2*3" is stored as "6". Cal writes back only on success, so a failed
                    // expression is stored without its prefix; "CAL_5" stores "5" because a single
                    // token is not evaluated.
                    if (right.IndexOf("CAL_") == 0)
                    {
                        right = right.Substring("CAL_".Length);
                        Cal(ref right);
                    }
                    // The indexer overwrites, so a later pair with the same name wins.
                    PairsToAdd[left] = right;
                }
            }

            return true;
        }

        /// <summary>
        /// Takes the text after the first "SetVariable#" (or the whole text when the tag is
        /// absent), cuts it at the first '[', and hands it to GetPairs. For example,
        /// "SetVariable#x:1;y:2[note]" sets x to "1" and y to "2".
        /// </summary>
        public bool GetVariables(Dictionary<string, string> TargetVariables, string ContentTxt)
        {
            string SetVariableContent = ContentTxt;
            string SetVariable = "SetVariable#";
            if (SetVariableContent.Contains(SetVariable))
            {
                SetVariableContent = SetVariableContent.Substring(
                    SetVariableContent.IndexOf(SetVariable) + SetVariable.Length);
            }
            if (SetVariableContent.Contains("["))
            {
                SetVariableContent = SetVariableContent.Substring(0, SetVariableContent.IndexOf("["));
            }

            return GetPairs(TargetVariables, SetVariableContent);
        }

        /// <summary>
        /// Uses the same tag and '[' trimming as GetVariables, with "RemoveVariable#". The rest is
        /// either a ';' list of names, "ALL", or "FROM:name" as the first entry.
        /// </summary>
        public bool RemoveVariables(Dictionary<string, string> TargetVariables, String ContentTxt)
        {
            string RemoveVariableContent = ContentTxt;
            string RemoveVariableTag = "RemoveVariable#";
            if (RemoveVariableContent.Contains(RemoveVariableTag))
            {
                RemoveVariableContent = RemoveVariableContent.Substring(
                    RemoveVariableContent.IndexOf(RemoveVariableTag) + RemoveVariableTag.Length);
            }
            if (RemoveVariableContent.Contains("["))
            {
                RemoveVariableContent = RemoveVariableContent.Substring(0, RemoveVariableContent.IndexOf("["));
            }
            String[] VariableNameList;
            VariableNameList = RemoveVariableContent.Split(';');
            if (VariableNameList.Length <= 0) { return false; }
            // ALL must be the whole first entry; it clears every key, including KEEP_ ones.
            if (VariableNameList[0] == "ALL")
            {
                TargetVariables.Clear();
                return true;
            }
            // FROM works on the dictionary's enumeration order: the named key and every key after
            // it are removed unless they start with "KEEP_". It returns false when the named key
            // is absent. Only this name is trimmed; names in a plain list must match exactly.
            if (VariableNameList[0].Contains("FROM:"))
            {
                String FromName = VariableNameList[0].Substring(
                    VariableNameList[0].IndexOf("FROM:") + "FROM:".Length).Trim();
                int iFrom = TargetVariables.Keys.ToList().IndexOf(FromName);
                if (iFrom < 0) { return false; }
                // The index advances only past kept keys. After a removal the same index is read
                // again, because the next entry now sits there. ElementAt is called afresh each
                // time, so removing inside the loop never disturbs a live enumerator.
                for (; iFrom < TargetVariables.Count;)
                {
                    KeyValuePair<String, String> P = TargetVariables.ElementAt(iFrom);
                    if (P.Key.IndexOf("KEEP_") != 0)
                    {
                        TargetVariables.Remove(TargetVariables.ElementAt(iFrom).Key);
                    }
                    else
                    {
                        iFrom++;
                    }
                }
                return true;
            }
            // Names that are not present are ignored, and the call still returns true.
            for (int i = 0; i < VariableNameList.Length; i++)
            {
                if (TargetVariables.ContainsKey(VariableNameList[i]))
                {
                    TargetVariables.Remove(VariableNameList[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Works like RemoveVariables with "ResetVariable#", but keys stay and their values become
        /// "".
        /// </summary>
        public bool ResetVariables(Dictionary<string, string> TargetVariables, String ContentTxt)
        {
            string ResetVariableContent = ContentTxt;
            string ResetVariableTag = "ResetVariable#";
            if (ResetVariableContent.Contains(ResetVariableTag))
            {
                ResetVariableContent = ResetVariableContent.Substring(
                    ResetVariableContent.IndexOf(ResetVariableTag) + ResetVariableTag.Length);
            }
            if (ResetVariableContent.Contains("["))
            {
                ResetVariableContent = ResetVariableContent.Substring(0, ResetVariableContent.IndexOf("["));
            }
            String[] VariableNameList;
            VariableNameList = ResetVariableContent.Split(';');
            if (VariableNameList.Length <= 0) { return false; }
            if (VariableNameList[0] == "ALL")
            {
                // ALL blanks every value, including KEEP_ keys. An index with ElementAt is used
                // instead of foreach, so writing values during the walk does not disturb an
                // enumerator.
                for (int i = 0; i < TargetVariables.Count; i++)
                {
                    KeyValuePair<String, string> P = TargetVariables.ElementAt(i);
                    String key = P.Key;
                    TargetVariables[key] = "";
                }
                return true;
            }
            if (VariableNameList[0].Contains("FROM:"))
            {
                String FromName = VariableNameList[0].Substring(
                    VariableNameList[0].IndexOf("FROM:") + "FROM:".Length).Trim();
                int iFrom = TargetVariables.Keys.ToList().IndexOf(FromName);
                if (iFrom < 0) { return false; }
                // FROM blanks the named key and all later ones in enumeration order, except KEEP_
                // keys, and returns false if the name is absent.
                for (int i = iFrom; i < TargetVariables.Count; i++)
                {
                    String keyFrom = TargetVariables.ElementAt(i).Key;
                    if (keyFrom.IndexOf("KEEP_") != 0)
                    {
                        TargetVariables[keyFrom] = "";
                    }
                }
                return true;
            }
            for (int i = 0; i < VariableNameList.Length; i++)
            {
                if (TargetVariables.ContainsKey(VariableNameList[i]))
                {
                    TargetVariables[VariableNameList[i]] = "";
                }
            }
            return true;
        }

        /// <summary>
        /// Copies every entry of DictionaryToMerge into TargetDictionary, replacing values for keys
        /// already present; keys found only in the target stay. For example, target {a:1,b:2}
        /// merged with {b:3,c:4} becomes {a:1,b:3,c:4}.
        /// </summary>
        public void MergeDictionary(Dictionary<string, string> TargetDictionary,
            Dictionary<string, string> DictionaryToMerge)
        {
            if (DictionaryToMerge.Count == 0) { return; }
            bool isOveride;
            foreach(string key in DictionaryToMerge.Keys)
            {
                isOveride = false;
                // Each pass repeats the same ContainsKey test, so an existing key is overwritten
                // and marked. With an empty target the body never runs, and the key is added
                // below.
                for (int i = 0; i < TargetDictionary.Keys.Count; i++)
                {
                    if (TargetDictionary.ContainsKey(key))
                    {
                        TargetDictionary[key] = DictionaryToMerge[key];
                        isOveride = true;
                    }
                }
                if (!isOveride)
                {
                    TargetDictionary.Add(key, DictionaryToMerge[key]);
                }
            }
        }

        /// <summary>
        /// True only if every condition holds. An empty condition set is true. A named variable
        /// that is missing makes the result false, and one that is not numeric (invariant culture)
        /// fails every numeric condition.
        /// </summary>
        public bool IfMeetConditions(Dictionary<String, String> GlobalVariables,
            Dictionary<String, String> Conditions)
        {
            if (Conditions.Count == 0) { return true; }

            double doubleCondition = 0;
            double doubleVariable = 0;
            string strCondition;

            foreach (string Name in Conditions.Keys)
            {
                if (!GlobalVariables.ContainsKey(Name))
                {
                    return false;
                }
                else
                {
                    // Each condition string must be non-empty, because its first character picks
                    // the test. A non-numeric variable fails only the '<', '>' and '=' forms;
                    // other conditions are compared as text below.
                    if (!double.TryParse(GlobalVariables[Name],
                        NumberStyles.Float, NumberFormatInfo.InvariantInfo, out doubleVariable)
                        && "<>=".IndexOf(Conditions[Name][0]) >= 0)
                    {
                        return false;
                    }
                    strCondition = Conditions[Name];
                    // "<n", "<=n", ">n", ">=n" and "=n" compare as numbers; anything else must
                    // equal the variable's text exactly. A variable "3.0" meets "=3" (3.0 == 3)
                    // but not "3" ("3.0" != "3").
                    switch (strCondition[0])
                    {
                        case '<':
                            strCondition = strCondition.Substring(1);
                            // With the '<' removed, a following '=' selects the inclusive test, so
                            // a variable of 5 meets "<=5" but fails "<5".
                            if (strCondition[0] == '=')
                            {
                                strCondition = strCondition.Substring(1);
                                if (!double.TryParse(strCondition,
                                    NumberStyles.Float,
                                    NumberFormatInfo.InvariantInfo, out doubleCondition))
                                {
                                    return false;
                                }
                                if (doubleVariable > doubleCondition)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                if (!double.TryParse(strCondition,
                                    NumberStyles.Float,
                                    NumberFormatInfo.InvariantInfo, out doubleCondition))
                                {
                                    return false;
                                }
                                if (doubleVariable >= doubleCondition)
                                {
                                    return false;
                                }
                            }
                            break;
                        case '>':
                            strCondition = strCondition.Substring(1);
                            if (strCondition[0] == '=')
                            {
                                strCondition = strCondition.Substring(1);
                                if (!double.TryParse(strCondition,
                                    NumberStyles.Float,
                                    NumberFormatInfo.InvariantInfo, out doubleCondition))
                                {
                                    return false;
                                }
                                if (doubleVariable < doubleCondition)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                if (!double.TryParse(strCondition,
                                    NumberStyles.Float,
                                    NumberFormatInfo.InvariantInfo, out doubleCondition))
                                {
                                    return false;
                                }
                                if (doubleVariable <= doubleCondition)
                                {
                                    return false;
                                }
                            }
                            break;
                        // '=' shares the default branch: a leading '=' means numeric equality,
                        // otherwise the test is plain text equality with the variable.
                        case '=':
                        default:
                            if (strCondition[0] == '=')
                            {
                                strCondition = strCondition.Substring(1);
                                if (!double.TryParse(strCondition,
                                    NumberStyles.Float,
                                    NumberFormatInfo.InvariantInfo, out doubleCondition))
                                {
                                    return false;
                                }
                                if (doubleVariable != doubleCondition)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                if (GlobalVariables[Name] != strCondition)
                                {
                                    return false;
                                }
                            }
                            break;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Writes "name:value;" for each entry in enumeration order, trailing ';' included, so
        /// {a:1,b:2} gives "a:1;b:2;". Values are written raw, so reading them back with
        /// PairTextToDictionary splits a value at ';' or '|', cuts it at '[', and rewrites yes/no
        /// and CAL_ values.
        /// </summary>
        public string DictionaryToPairText(Dictionary<string, string> SourceDictionary)
        {
            if (SourceDictionary.Count == 0) { return ""; }
            string PairText = "";

            foreach (string s in SourceDictionary.Keys)
            {
                PairText = PairText + s + ":" + SourceDictionary[s] + ";";
            }

            return PairText;
        }

        /// <summary>
        /// Always returns a new dictionary. GetPairs returns false only for a null dictionary or an
        /// empty split, and neither can happen here, so its result is not checked.
        /// </summary>
        public Dictionary<string, string> PairTextToDictionary(string PairText)
        {
            Dictionary<String, String> Result = new Dictionary<string, string>();

            GetPairs(Result, PairText);
            return Result;
        }

        /// <summary>
        /// Returns strDateTime2 minus strDateTime1 in milliseconds, which is positive when the
        /// first argument is the later time, and 0 when either is null or empty. Stamps that differ
        /// only in the fraction, 000000 versus 001500, give 1.5.
        /// </summary>
        public double CalTimeDiffInMS(string strDateTime2, string strDateTime1)
        {
            if (String.IsNullOrEmpty(strDateTime1) || String.IsNullOrEmpty(strDateTime2)) { return 0.0; }
            DateTime Time1 = DateTime.ParseExact(
                strDateTime1,
                DateTimeFormat,
                CultureInfo.InvariantCulture);

            DateTime Time2 = DateTime.ParseExact(
                strDateTime2,
                DateTimeFormat,
                CultureInfo.InvariantCulture);

            return (Time2 - Time1).TotalMilliseconds;
        }
        /// <summary>
        /// Same order as the string overload: first argument minus second.
        /// </summary>
        public double CalTimeDiffInMS(DateTime DateTime2, DateTime DateTime1)
        {
            return (DateTime2 - DateTime1).TotalMilliseconds;
        }

        /// <summary>
        /// Returns the first run of digits in str, with at most one '.' and a leading '-';
        /// "ab-12.5cd" gives "-12.5" and "5-3" gives "5". The result is plain text and may be "",
        /// may end in '.' as "x7.y" gives "7.", or may be just "-" as for "ab-".
        /// </summary>
        public string GetFirstNumStr(string str)
        {
            if (String.IsNullOrEmpty(str)) { return ""; }
            string NumStr = "";
            bool HaveDigital = false;
            bool HavePoint = false;
            bool HaveMin = false;

            foreach (char C in str)
            {
                if (C <= '9' && C >= '0')
                {
                    NumStr = NumStr + C;
                    HaveDigital = true;
                    continue;
                }
                // A '.' is taken once per run, before or after digits; a second '.' after digits
                // ends the scan, so "1.2.3" gives "1.2".
                if (!HavePoint && C == '.')
                {
                    NumStr = NumStr + C;
                    HavePoint = true;
                    continue;
                }
                // A '-' counts only before any digit. If a '-' or '.' was already collected, the
                // run restarts as "-", so ".-3" gives "-3". A '-' after digits ends the scan.
                if (!HaveDigital && C == '-')
                {
                    if (!HaveDigital && (HaveMin || HavePoint))
                    {
                        NumStr = "-";
                    }
                    else
                    {
                        NumStr = NumStr + C;
                    }
                    HaveMin = true;
                    continue;
                }
                // Once a digit has been seen, any other character ends the scan; before that, it
                // discards the sign or point gathered so far and starts over.
                if (HaveDigital) { break; }
                NumStr = "";
                HaveDigital = false;
                HavePoint = false;
            }
            return NumStr;
        }

        /// <summary>
        /// True for an optional leading sign followed by digits and dots, with 'E'/'e' allowed only
        /// when a digit, dot or signed digit follows. A single character must be a digit. Dots are
        /// not counted, so "1.2.3" passes. An empty string throws.
        /// </summary>
        public bool IsNum(string Expression)
        {
            if (Expression.Length == 1 && Char.IsDigit(Expression[0]) == false) { return false; }
            int DigtalIndex = 0;
            // A leading sign is skipped, so j starts at 1 and the exponent-sign test below can
            // always read j-1.
            if (Expression[0] == '+' || Expression[0] == '-') { DigtalIndex = 1; }
            for (int j = DigtalIndex; j < Expression.Length; j++)
            {
                if (Char.IsDigit(Expression[j]) == false && Expression[j] != '.')
                {
                    // 'E' passes only when a character that can begin an exponent follows it, so
                    // "1E5" and "1E-5" pass while "1E" fails.
                    if ((Expression[j] == 'E' || Expression[j] == 'e')
                        && j != Expression.Length - 1
                        && (Char.IsDigit(Expression[j + 1])
                        || Expression[j + 1] == '.'
                        || Expression[j + 1] == '+' || Expression[j + 1] == '-'))
                    {
                        continue;
                    }
                    // A sign belongs to the number only right after its 'E' or 'e', as in "1E-5".
                    if ((Expression[j] == '+' || Expression[j] == '-')
                        && (Expression[j - 1] == 'E' || Expression[j - 1] == 'e')
                        && j != Expression.Length - 1
                        && Char.IsDigit(Expression[j + 1]))
                    {
                        continue;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Evaluates Expression in place and returns true only if it reduces to one token, so "2*3"
        /// becomes "6". Fewer than three tokens fails, which leaves a plain number such as "-5"
        /// unchanged with false returned. On failure Expression is not written.
        /// </summary>
        public bool Cal(ref string Expression)
        {
            List<string> Elements;
            Elements = SplitExpression(Expression);
            if (Elements.Count <= 2) { return false; }
            if (!Cal(Elements)) { return false; }
            if (Elements.Count > 1) { return false; }
            Expression = Elements[0];
            return true;
        }

        public bool Cal(List<string> Elements)
        {
            bool DoSomething;
            do
            {
                DoSomething = false;
                for (int i = 0; i < Elements.Count - 2; i++)
                {
                    // "( x )" collapses to x once x is a single token, so parentheses disappear
                    // after their contents have been reduced.
                    if (Elements[i] == "(" && Elements[i + 2] == ")")
                    {
                        Elements.RemoveAt(i + 2);
                        Elements.RemoveAt(i);
                        DoSomething = true;
                        break;
                    }
                    // Binary step on number, operator, number. '*' and '/' apply at once at the
                    // leftmost place where they fit; '+' and '-' may wait, as shown below.
                    if (IsNum(Elements[i]) && IsNum(Elements[i + 2]))
                    {
                        double Left, Right;
                        Left = Convert.ToDouble(Elements[i]);
                        Right = Convert.ToDouble(Elements[i + 2]);
                        switch (Elements[i + 1][0])
                        {
                            case '*':
                                Elements[i] = (Left * Right).ToString();
                                DoSomething = true;
                                break;
                            case '/':
                                // Division by zero fails the whole evaluation instead of producing
                                // infinity.
                                if (Right == 0) { return false; }
                                Elements[i] = (Left / Right).ToString();
                                DoSomething = true;
                                break;
                            case '+':
                                // '+' runs only if the right operand is the last token or is
                                // followed by ')', '+' or '-'; otherwise the break leaves the pair
                                // for a later pass. For "1+2*3", at i=0 the token after 2 is '*',
                                // so nothing happens; at i=2, 2*3 gives 6, and the next pass gives
                                // 1+6 = 7.
                                if (Elements.Count > 3)
                                {
                                    // i == Count-3 means the right operand at i+2 is the last
                                    // token, so there is no token at i+3 to look at.
                                    if (i != Elements.Count - 3
                                        && Elements[i + 3][0] != ')'
                                        && Elements[i + 3][0] != '+'
                                        && Elements[i + 3][0] != '-')
                                    {
                                        break;
                                    }
                                }
                                Elements[i] = (Left + Right).ToString();
                                DoSomething = true;
                                break;
                            case '-':
                                if (Elements.Count > 3)
                                {
                                    if (i != Elements.Count - 3
                                        && Elements[i + 3][0] != ')'
                                        && Elements[i + 3][0] != '+'
                                        && Elements[i + 3][0] != '-')
                                    {
                                        break;
                                    }
                                }
                                Elements[i] = (Left - Right).ToString();
                                DoSomething = true;
                                break;
                            // Any other middle token, such as ',' between two numbers, fails the
                            // evaluation.
                            default:
                                return false;
                        }
                        // Three tokens become one, with the result at i. Removing i+2 before i+1
                        // keeps i+1 pointing at the operator.
                        if (DoSomething)
                        {
                            Elements.RemoveAt(i + 2);
                            Elements.RemoveAt(i + 1);
                            break;
                        }
                    }

                    if (Char.IsLetter(Elements[i][0]))
                    {
                        if (Elements[i] == "acos")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                // Outside [-1, 1], acos has no real value, so the evaluation fails
                                // instead of writing NaN.
                                if (Num < -1 || Num > 1) { return false; }
                                Elements[i] = (Math.Acos(Num)).ToString();
                                DoSomething = true;
                                // Tokens are removed from the highest index down, so lower indices
                                // stay valid and the result remains at i.
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "asin")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                if (Num < -1 || Num > 1) { return false; }
                                DoSomething = true;
                                Elements[i] = (Math.Asin(Num)).ToString();
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "atan")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Atan(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        // Two-argument form: atan2 ( y , x ) needs tokens i..i+5, with the comma
                        // at i+3. The arguments go to Math.Atan2 in the same order.
                        if (Elements[i] == "atan2")
                        {
                            if (i + 5 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 5][0] == ')')
                            {
                                double Y = Convert.ToDouble(Elements[i + 2]);
                                double X = Convert.ToDouble(Elements[i + 4]);
                                Elements[i] = (Math.Atan2(Y, X)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 5);
                                Elements.RemoveAt(i + 4);
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "cos")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Cos(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "cosh")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Cosh(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "exp")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Exp(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }

                        if (Elements[i] == "Abs")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Abs(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "floor")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Floor(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        // Math.Log and Math.Log10 are not range-checked here: an input of zero
                        // gives -Infinity and a negative input gives NaN, written as text.
                        if (Elements[i] == "log")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Log(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "log10")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Log10(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        // The base is the token at i+2 and the exponent the one at i+4, so pow ( 2
                        // , 3 ) gives 8.
                        if (Elements[i] == "pow")
                        {
                            if (i + 5 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 5][0] == ')')
                            {
                                double BaseNum = Convert.ToDouble(Elements[i + 2]);
                                double TopNum = Convert.ToDouble(Elements[i + 4]);
                                Elements[i] = (Math.Pow(BaseNum, TopNum)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 5);
                                Elements.RemoveAt(i + 4);
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "sin")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Sin(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "sinh")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Sinh(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "sqrt")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                // Negative input fails instead of yielding NaN.
                                if (Num < 0) { return false; }
                                Elements[i] = (Math.Sqrt(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "tan")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Tan(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                        if (Elements[i] == "tanh")
                        {
                            if (i + 3 > Elements.Count - 1) { return false; }
                            if (Elements[i + 1][0] == '(' && Elements[i + 3][0] == ')')
                            {
                                double Num = Convert.ToDouble(Elements[i + 2]);
                                Elements[i] = (Math.Tanh(Num)).ToString();
                                DoSomething = true;
                                Elements.RemoveAt(i + 3);
                                Elements.RemoveAt(i + 2);
                                Elements.RemoveAt(i + 1);
                                break;
                            }
                        }
                    }

                }
                // A pass with no rewrite means the remaining tokens fit no rule. For example,
                // "foo(1)" is reduced to foo followed by 1 and then stalls.
                if (!DoSomething) { return false; }
            } while (Elements.Count > 1);
            return true;

        }

        #endregion

        /// <summary>
        /// Cuts expression text into tokens: numbers and names, single-character operators, '(' ')'
        /// and ','. Whitespace is dropped. A binary minus is then rewritten as plus of a negated
        /// operand, so "5-3-1" becomes 5 + -3 + -1, which Cal adds left to right to get 1.
        /// </summary>
        public List<string> SplitExpression(string Expression)
        {
            List<string> Result = new List<string>();
            // Each pass scans the remaining text up to its first split point, adds the text before
            // it (if any) and the split character as tokens, then continues with the rest. A pass
            // with no split adds what is left as the last token, so empty input yields one empty
            // token.
            do
            {
                bool Divided = false;
                for (int j = 0; j < Expression.Length; j++)
                {
                    if (Expression[j] == ' ' || Expression[j] == '\t' || Expression[j] == '\n')
                    {
                        // Removes the whitespace and steps j back, so the character that moved
                        // into position j is checked next.
                        Expression = Expression.Substring(0, j) + Expression.Substring(j + 1);
                        j--;
                        Divided = true;
                        continue;
                    }
                    // A sign at the start of the remaining text is unary, except right after ')'.
                    if (j > 0 || (Result.Count > 0 && Result[Result.Count - 1] == ")"))
                    {
                        if (Expression[j] == '+' || Expression[j] == '-')
                        {
                            // A sign right after 'E' or 'e' stays inside the number, so "1E-5" is
                            // one token. At j == 0, reached only after ')', there is no previous
                            // character to test.
                            if (j == 0 || (Expression[j - 1] != 'E' && Expression[j - 1] != 'e'))
                            {
                                string DividedElement = Expression.Substring(0, j);
                                if (!String.IsNullOrEmpty(DividedElement)) { Result.Add(DividedElement); }
                                DividedElement = Expression.Substring(j, 1);
                                Result.Add(DividedElement);
                                Expression = Expression.Substring(j + 1);
                                Divided = true;
                                break;
                            }
                        }

                    }
                    // '*', '/', ')' and ',' split wherever they appear, and '(' below does the
                    // same, so a name before it such as "sin" becomes its own token.
                    if (Expression[j] == '*' || Expression[j] == '/' || Expression[j] == ')' || Expression[j] == ',')
                    {
                        string DividedElement = Expression.Substring(0, j);
                        if (!String.IsNullOrEmpty(DividedElement)) { Result.Add(DividedElement); }
                        DividedElement = Expression.Substring(j, 1);
                        Result.Add(DividedElement);
                        Expression = Expression.Substring(j + 1);
                        Divided = true;
                        break;
                    }
                    if (Expression[j] == '(')
                    {
                        string DividedElement = Expression.Substring(0, j);
                        if (!String.IsNullOrEmpty(DividedElement)) { Result.Add(DividedElement); }
                        DividedElement = Expression.Substring(j, 1);
                        Result.Add(DividedElement);
                        Expression = Expression.Substring(j + 1);
                        Divided = true;
                        break;
                    }
                }
                if (!Divided)
                {
                    Result.Add(Expression);
                    break;
                }
            } while (Expression.Length != 0);

            // Every lone '-' token becomes '+', with the sign moved into the operand: a number is
            // negated, "+3" becomes "-3", "-3" becomes "3", and a name gets "( -1 ) *" placed
            // before it. So 2 - sin ( 0 ) becomes 2 + ( -1 ) * sin ( 0 ). A '-' before '(' is left
            // as it is and handled by Cal's '-' rule.
            for (int i = 0; i < Result.Count - 1; i++)
            {
                if (Result[i][0] == '-' && Result[i].Length <= 1)
                {
                    if (IsNum(Result[i + 1]) && Result[i + 1][0] != '+' && Result[i + 1][0] != '-')
                    {
                        Result[i] = "+";
                        Result[i + 1] = "-" + Result[i + 1];
                        continue;
                    }
                    if (Result[i + 1].Length > 1 && Result[i + 1][0] == '+' && Char.IsDigit(Result[i + 1][1]))
                    {
                        Result[i] = "+";
                        Result[i + 1] = "-" + Result[i + 1].Substring(1);
                        continue;
                    }
                    if (Result[i + 1].Length > 1 && Result[i + 1][0] == '-' && Char.IsDigit(Result[i + 1][1]))
                    {
                        Result[i] = "+";
                        Result[i + 1] = Result[i + 1].Substring(1);
                        continue;
                    }
                    if (Char.IsLetter(Result[i + 1][0]))
                    {
                        Result[i] = "+";
                        Result.Insert(i + 1, "(");
                        Result.Insert(i + 2, "-1");
                        Result.Insert(i + 3, ")");
                        Result.Insert(i + 4, "*");
                    }

                }
            }
            // A leading "+" is dropped when a number or signed number follows, so the list starts
            // with an operand.
            if (Result[0] == "+")
            {
                if (Char.IsDigit(Result[1][0]))
                {
                    Result.RemoveAt(0);
                }
                else
                {
                    if (Result[1][0] == '+' && Char.IsDigit(Result[1][1]))
                    {
                        Result[1] = Result[1].Substring(1);
                        Result.RemoveAt(0);
                    }
                    if (Result[1][0] == '-' && Char.IsDigit(Result[1][1]))
                    {
                        Result.RemoveAt(0);
                    }
                }
            }
            // Likewise, a '+' right after '(' is dropped when a number or signed number follows
            // it.
            for (int i = 0; i < Result.Count - 1; i++)
            {
                if (Result[i][0] == '(' && Result[i + 1] == "+")
                {
                    if (i + 2 <= Result.Count - 1 && IsNum(Result[i + 2]))
                    {
                        Result.RemoveAt(i + 1);
                    }
                    if (Result[i + 2][0] == '+' && Char.IsDigit(Result[i + 2][1]))
                    {
                        Result[i + 2] = Result[i + 2].Substring(1);
                        Result.RemoveAt(i + 1);
                    }
                    if (Result[i + 2][0] == '-' && Char.IsDigit(Result[i + 2][1]))
                    {
                        Result.RemoveAt(i + 1);
                    }
                }

            }

            return Result;
        }
        
        /// <summary>
        /// Switches the current thread to LCID 1033 (en-US) and reapplies the resources compiled
        /// for TargetType to the form. If the machine's installed UI language is zh-CN, nothing
        /// changes.
        /// </summary>
        public void SetLanguage(Form TargetForm, Type TargetType)
        {
            // InstalledUICulture is the operating system's install language, not the thread's
            // current culture, so a culture set earlier on the thread does not affect this test.
            string CurLocalLanguage = System.Globalization.CultureInfo.InstalledUICulture.Name;
            if (CurLocalLanguage == "zh-CN")
            {
                return;
            }

            int LcidNum = 1033;
            System.Globalization.CultureInfo ci;
            // If the culture cannot be created, the form is left unchanged.
            try
            {
                 ci = new System.Globalization.CultureInfo(LcidNum);
            }
            catch (Exception)
            {
                return;
            }

            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;

            System.ComponentModel.ComponentResourceManager resources
                = new System.ComponentModel.ComponentResourceManager(TargetType);

            TargetForm.SuspendLayout();
            // "$this" is the resource key prefix the Windows Forms designer uses for the form
            // itself.
            resources.ApplyResources(TargetForm, "$this");

            // Only two levels of controls are visited: the form's direct children and their direct
            // children. Anything nested deeper keeps its old texts.
            foreach (Control c in TargetForm.Controls)
            {
                resources.ApplyResources(c, c.Name);
                if (c.HasChildren)
                {
                    foreach (Control innercontrol in c.Controls)
                    {
                        resources.ApplyResources(innercontrol, innercontrol.Name);
                    }
                }

                // Menu items are components rather than controls, so they are walked separately:
                // top-level items and one level of their dropdown items.
                if (c is MenuStrip)
                {
                    resources.ApplyResources(c, c.Name);
                    MenuStrip ms = (MenuStrip)c;
                    if (ms.Items.Count > 0)
                    {
                        foreach (ToolStripItem tsmi in ms.Items)
                        {
                            resources.ApplyResources(tsmi, tsmi.Name);
                            if (tsmi is ToolStripDropDownItem && ((ToolStripDropDownItem)tsmi).DropDownItems.Count > 0)
                            {
                                foreach (ToolStripItem tsmiinner in ((ToolStripDropDownItem)tsmi).DropDownItems)
                                {
                                    resources.ApplyResources(tsmiinner, tsmiinner.Name);
                                }
                            }
                        }
                    }
                }

            }
            // Layout was suspended while properties changed, so it is recalculated once here, and
            // Refresh then repaints the form.
            TargetForm.ResumeLayout();
            TargetForm.Refresh();
        }
    }

}
