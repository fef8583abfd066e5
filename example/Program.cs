using System;
using System.Collections.Generic;

namespace Example
{
    /// <summary>
    /// Reads the first argument as pair text and prints its variables as pair text. A second
    /// argument is read as conditions in pair text, and whether the variables meet them is printed.
    /// </summary>
    public class Program
    {
        public static void Main(string[] Args)
        {
            UniExpTools.UniExpTools Tools = new UniExpTools.UniExpTools();
            Dictionary<string, string> Variables = Tools.PairTextToDictionary(Args[0]);
            Console.WriteLine(Tools.DictionaryToPairText(Variables));
            if (Args.Length > 1)
            {
                Console.WriteLine(Tools.IfMeetConditions(Variables, Tools.PairTextToDictionary(Args[1])));
            }
        }
    }
}
