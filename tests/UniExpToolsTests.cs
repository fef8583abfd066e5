/*
 * Checks, with xUnit facts, the behaviour expected of UniExpTools: evaluating arithmetic text with
 * Cal, reading pair text into dictionaries and writing it back, the SetVariable, RemoveVariable
 * and ResetVariable commands on a variable dictionary, condition checks, time differences,
 * first-number extraction and switching a form's texts with SetLanguage. Each fact builds its
 * inputs inline or from SampleVariables, then asserts on return values or on the changed
 * dictionary. xUnit creates a new class instance per fact, so the Tools field is not shared
 * between facts, but the form fact changes the current thread's UI culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Xunit;

namespace UniExpToolsTests
{
    public class UniExpToolsTests
    {
        private readonly UniExpTools.UniExpTools Tools = new UniExpTools.UniExpTools();

        /// <summary>
        /// Cal rewrites the text in place through ref, so this passes a copy, asserts success with
        /// the remaining text as the failure message, and returns the rewritten result.
        /// </summary>
        private string Calculated(string Expression)
        {
            Assert.True(Tools.Cal(ref Expression), Expression);
            return Expression;
        }

        [Fact]
        public void CalEvaluatesExpressions()
        {
            Assert.Equal("7", Calculated("1+2*3"));
            Assert.Equal("9", Calculated("2*(3+4)-5"));
            Assert.Equal("15", Calculated("pow(2,3)*2-1"));
        }

        [Fact]
        public void CalRefusesAndKeepsTheText()
        {
            // Division by zero, a negative square root, a lone number and a sign before a leading
            // bracket are each expected to make Cal return false and leave the ref text exactly as
            // given.
            foreach (string Refused in new[] { "1/0", "sqrt(-1)", "5", "-(1)+2" })
            {
                string Expression = Refused;
                Assert.False(Tools.Cal(ref Expression), Refused);
                Assert.Equal(Refused, Expression);
            }
        }

        [Fact]
        public void CalHandlesSignsAfterBracketsExponentsAndDoubleSigns()
        {
            Assert.Equal("5", Calculated("sqrt(16)+1"));
            Assert.Equal("5", Calculated("2+sin(0)+sqrt(9)"));
            Assert.Equal("0", Calculated("(1+2)-3"));
            Assert.Equal("0", Calculated("(-2)+1+1"));
            Assert.Equal("-10", Calculated("-5*2"));
            Assert.Equal("0.5", Calculated("pow(2,-1)"));
            // Results are in double's default text form, so 1E-5*2 comes back in exponent notation
            // as 2E-05.
            Assert.Equal("2E-05", Calculated("1E-5*2"));
            Assert.Equal("1.00001", Calculated("0.0001*0.1+1"));
            // A doubled sign is folded: 2--5 is taken as 2+5 and 2-+5 as 2-5.
            Assert.Equal("7", Calculated("2--5"));
            Assert.Equal("-3", Calculated("2-+5"));
        }

        [Fact]
        public void PairTextIsReadIntoADictionary()
        {
            // Both ; and | separate pairs and -> works like :, a bracketed suffix such as [ms] and
            // surrounding spaces are dropped, yes becomes Yes, a CAL_ value is evaluated, and a
            // CAL_ value that Cal refuses keeps its expression without the prefix.
            Dictionary<string, string> Pairs =
                Tools.PairTextToDictionary("a:1;b->2|c: 3[ms];d:yes;f:CAL_2*(3+4)-5;g:CAL_1/0");
            Assert.Equal("1", Pairs["a"]);
            Assert.Equal("2", Pairs["b"]);
            Assert.Equal("3", Pairs["c"]);
            Assert.Equal("Yes", Pairs["d"]);
            Assert.Equal("9", Pairs["f"]);
            Assert.Equal("1/0", Pairs["g"]);
            // A null target dictionary makes GetPairs return false.
            Assert.False(Tools.GetPairs(null, "a:1"));
        }

        [Fact]
        public void ValueIsFoundByItsWholeName()
        {
            // Names match whole: with ab:1;a:2 the name a skips ab and gives 2, xa is not taken
            // for a, and a missing name gives an empty string.
            Assert.Equal("2", Tools.GetValueByNameFromPairsText("ab:1;a:2", "a"));
            Assert.Equal("1", Tools.GetValueByNameFromPairsText("a:1;b:2", "a"));
            Assert.Equal("2", Tools.GetValueByNameFromPairsText("a:1;b:2", "b"));
            Assert.Equal("", Tools.GetValueByNameFromPairsText("a:1;b:2", "c"));
            Assert.Equal("", Tools.GetValueByNameFromPairsText("xa:1;b:2", "a"));
        }

        [Fact]
        public void DictionaryIsWrittenAsPairText()
        {
            Dictionary<string, string> Source = new Dictionary<string, string> { { "x", "1" }, { "y", "two" } };
            // Each pair is written as name:value followed by ;, in the dictionary's order, so an
            // empty dictionary writes an empty string.
            Assert.Equal("x:1;y:two;", Tools.DictionaryToPairText(Source));
            Assert.Equal("", Tools.DictionaryToPairText(new Dictionary<string, string>()));
        }

        [Fact]
        public void SetVariableCommandSetsVariables()
        {
            Dictionary<string, string> Variables = new Dictionary<string, string>();
            // The pairs after # are read as pair text, so the [note] suffix is dropped and CAL_1+1
            // is stored as 2.
            Assert.True(Tools.GetVariables(Variables, "Step SetVariable#x:1;y:CAL_1+1[note]"));
            Assert.Equal("1", Variables["x"]);
            Assert.Equal("2", Variables["y"]);
        }

        /// <summary>
        /// The key order a, x, KEEP_k, y matters to the ordered Keys and Values assertions below.
        /// </summary>
        private static Dictionary<string, string> SampleVariables()
        {
            return new Dictionary<string, string> { { "a", "0" }, { "x", "1" }, { "KEEP_k", "2" }, { "y", "3" } };
        }

        [Fact]
        public void RemoveVariableCommandRemovesVariables()
        {
            Dictionary<string, string> Variables = SampleVariables();
            // FROM:x removes x and every later key except the KEEP_ prefixed one, so a and KEEP_k
            // remain; a FROM name that is absent returns false.
            Assert.True(Tools.RemoveVariables(Variables, "RemoveVariable#FROM:x"));
            Assert.Equal(new[] { "a", "KEEP_k" }, Variables.Keys);
            Assert.False(Tools.RemoveVariables(Variables, "RemoveVariable#FROM:missing"));

            Variables = SampleVariables();
            // A ;-separated list removes just those names, and ALL empties the dictionary.
            Assert.True(Tools.RemoveVariables(Variables, "RemoveVariable#a;y"));
            Assert.Equal(new[] { "x", "KEEP_k" }, Variables.Keys);
            Assert.True(Tools.RemoveVariables(Variables, "RemoveVariable#ALL"));
            Assert.Empty(Variables);
        }

        [Fact]
        public void ResetVariableCommandEmptiesValues()
        {
            Dictionary<string, string> Variables = SampleVariables();
            // Resetting keeps every key and empties values: ALL empties all four, while FROM:x
            // empties x and y but leaves KEEP_k at 2.
            Assert.True(Tools.ResetVariables(Variables, "ResetVariable#ALL"));
            Assert.Equal(new[] { "", "", "", "" }, Variables.Values);

            Variables = SampleVariables();
            Assert.True(Tools.ResetVariables(Variables, "ResetVariable#FROM:x"));
            Assert.Equal(new[] { "0", "", "2", "" }, Variables.Values);
            Assert.False(Tools.ResetVariables(Variables, "ResetVariable#FROM:missing"));

            Variables = SampleVariables();
            // An explicitly named KEEP_k is emptied too, so the prefix shields a key only from a
            // FROM range, not from ALL or a name.
            Assert.True(Tools.ResetVariables(Variables, "ResetVariable#a;KEEP_k"));
            Assert.Equal(new[] { "", "1", "", "3" }, Variables.Values);
        }

        [Fact]
        public void DictionariesAreMerged()
        {
            Dictionary<string, string> Target = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
            // Values from the second dictionary overwrite matching keys, and new keys follow the
            // existing ones.
            Tools.MergeDictionary(Target, new Dictionary<string, string> { { "b", "20" }, { "c", "30" } });
            Assert.Equal("a:1;b:20;c:30;", Tools.DictionaryToPairText(Target));
        }

        [Fact]
        public void ConditionsAreCheckedOnVariables()
        {
            Dictionary<string, string> Variables = Tools.PairTextToDictionary("Flag:yes;Count:5;Name:abc");
            // Flag was stored as Yes from yes, so the condition Yes matches; >=5 compares Count as
            // a number, and an empty condition set is met.
            Assert.True(Tools.IfMeetConditions(Variables, Tools.PairTextToDictionary("Flag:Yes;Count:>=5")));
            Assert.False(Tools.IfMeetConditions(Variables, Tools.PairTextToDictionary("Flag:No")));
            Assert.True(Tools.IfMeetConditions(Variables, Tools.PairTextToDictionary("Name:abc")));
            Assert.True(Tools.IfMeetConditions(Variables, new Dictionary<string, string>()));
        }

        [Fact]
        public void NumericConditionsAndMissingVariables()
        {
            Dictionary<string, string> Variables = Tools.PairTextToDictionary("Count:5;Name:abc");
            // Each operator is checked against Count 5; a numeric comparison on the text abc and a
            // condition on an absent variable are both expected to fail.
            foreach (string Holds in new[] { "<6", "<=5", ">4", ">=5", "=5" })
            {
                Assert.True(Tools.IfMeetConditions(Variables, Tools.PairTextToDictionary("Count:" + Holds)), Holds);
            }
            foreach (string Fails in new[] { "Count:<5", "Count:<=4", "Count:>5", "Count:>=6", "Count:=4", "Name:>1", "Missing:1" })
            {
                Assert.False(Tools.IfMeetConditions(Variables, Tools.PairTextToDictionary(Fails)), Fails);
            }
        }

        [Fact]
        public void TimeDifferenceIsInMilliseconds()
        {
            // Timestamp text puts a colon before six fractional digits, so times 1.5 seconds apart
            // give 1500; an empty first text gives 0, and DateTime arguments give first minus
            // second, so a second value 250 ms later gives -250.
            Assert.Equal(1500, Tools.CalTimeDiffInMS("2026-12-13 10:00:01:500000", "2026-12-13 10:00:00:000000"));
            Assert.Equal(0, Tools.CalTimeDiffInMS("", "2026-12-13 10:00:00:000000"));
            Assert.Equal(-250, Tools.CalTimeDiffInMS(new DateTime(2026, 12, 13), new DateTime(2026, 12, 13, 0, 0, 0, 250)));
        }

        [Fact]
        public void FirstNumberIsFound()
        {
            Assert.Equal("-12.5", Tools.GetFirstNumStr("ab-12.5cd"));
            Assert.Equal("", Tools.GetFirstNumStr("none"));
        }

        [Fact]
        public void FormIsSwitchedToEnglish()
        {
            // English is expected only when the installed UI culture is not zh-CN; SetLanguage
            // also leaves the thread's UI culture at en-US after this fact.
            Assert.NotEqual("zh-CN", CultureInfo.InstalledUICulture.Name);
            using (DemoForm Form = new DemoForm())
            {
                Tools.SetLanguage(Form, typeof(DemoForm));
                Assert.Equal("Demo", Form.Text);
                Assert.Equal("OK", Form.OkButton.Text);
                // ExitItem sits in a drop-down after a separator, under a menu that itself follows
                // a separator, so this shows separators are stepped over.
                Assert.Equal("Exit", Form.ExitItem.Text);
                Assert.Equal("en-US", Thread.CurrentThread.CurrentUICulture.Name);
            }
        }
    }
}
