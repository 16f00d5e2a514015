/*
 * Finds banned words in text using two word lists read from a stream. Load lowercases each line,
 * puts lines with a leading '#' (mark removed) into BadWord and the others into BadWordLong, sorts
 * both, and builds WordSeperator from every punctuation and separator character. CheckForBadWord
 * first matches BadWord entries even when they are spelled across punctuation or spaces, provided
 * the match starts and ends at a word boundary. It then looks up each whole word in BadWordLong by
 * binary search. Load must run before CheckForBadWord so BadWordLong is sorted and WordSeperator
 * is set.
 */
using GameStaticData;
using SyraLin.Math;
using SimulationShared.Combat;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SimulationShared {
    public static class SimProfanityFilter {

        /// <summary>
        /// Returns pairs of inclusive start and end indices into the lowercased text, one pair per
        /// hit, or null when nothing matches.
        /// </summary>
        public static List<Tuple<int, int>> CheckForBadWord(string _sText) {
            List<Tuple<int, int>> aBannedIndices = null;
            var sText = _sText.ToLowerInvariant();
            // Dropping punctuation and separators makes a word spelled across them, such as
            // "b.a.d", contiguous in the compacted copy.
            var characters = sText.Where(c => !char.IsPunctuation(c) && !char.IsSeparator(c)).ToArray();
            var sTextWithoutSeperator = new string(characters);
            int[] wordIndices;
            var previousIndex = 0;
            {
                // wordIndices maps each compacted position back to its position in sText.
                // Searching from one past the previous hit finds the right character, because only
                // removed punctuation and separators lie between the two.
                wordIndices = new int[sTextWithoutSeperator.Length];
                int index = 0;
                foreach (var c in sTextWithoutSeperator) {
                    wordIndices[index] = sText.IndexOf(c, previousIndex);
                    previousIndex = wordIndices[index] + 1;
                    ++index;
                }
            }

            foreach (var badWord in BadWord) {
                var index = 0;
                while (index >= 0) {
                    // An ordinal search from index. A hit counts only if the characters in sText
                    // just before its first letter and just after its last letter are punctuation,
                    // separators or the text edge. Example: in "a bad, day" the compacted
                    // "abadday" has "bad" at 1, which maps to sText 2..4 with a space before and a
                    // comma after, so (2, 4) is recorded.
                    index = sTextWithoutSeperator.IndexOf(badWord, index, StringComparison.Ordinal);
                    if (index >= 0) {
                        bool beginsCorrectly = false;
                        var charIndex = wordIndices[index];
                        if (charIndex > 0) {
                            var c = sText[charIndex - 1];
                            if (char.IsPunctuation(c) || char.IsSeparator(c))
                                beginsCorrectly = true;
                        } else
                            beginsCorrectly = true;

                        var endsCorrectly = false;
                        if (beginsCorrectly) {
                            charIndex = wordIndices[index + badWord.Length - 1];
                            if (charIndex < sText.Length - 1) {
                                var c = sText[charIndex + 1];
                                if (char.IsPunctuation(c) || char.IsSeparator(c))
                                    endsCorrectly = true;
                            } else
                                endsCorrectly = true;
                        }
                        if (beginsCorrectly) {
                            if (endsCorrectly) {
                                if (aBannedIndices == null)
                                    aBannedIndices = new List<Tuple<int, int>>();
                                aBannedIndices.Add(new Tuple<int, int>(wordIndices[index],
                                    wordIndices[index + badWord.Length - 1]));
                            }
                        }

                        // Advancing by one rather than by the word length also finds overlapping
                        // occurrences. The loop ends when IndexOf returns -1.
                        ++index;
                    }
                }
            }

            {
                // The second pass splits the lowercased text on the separator set built by Load
                // and tests each whole word against the long list.
                var words = sText.Split(WordSeperator, StringSplitOptions.RemoveEmptyEntries);
                var wordsIndice = new int[words.Length];
                {
                    var fCheckedIndex = 0;
                    var i = 0;
                    foreach (var sWord in words) {
                        // Searching from just past the end of the previous word finds the position of a
                        // repeated word in order.
                        wordsIndice[i] = sText.IndexOf(sWord, fCheckedIndex);
                        fCheckedIndex = wordsIndice[i] + sWord.Length;
                        ++i;
                    }
                }

                for (int i = 0; i < words.Length; ++i) {
                    var word = words[i];
                    // BinarySearch relies on the sort done in Load. Words of one character are
                    // never looked up.
                    if (word.Length > 1 && BadWordLong.BinarySearch(word) >= 0) {
                        if (aBannedIndices == null)
                            aBannedIndices = new List<Tuple<int, int>>();
                        aBannedIndices.Add(new Tuple<int, int>(wordsIndice[i], wordsIndice[i] + word.Length - 1));
                    }
                }



                return aBannedIndices;
            }
        }

        public static List<string> s_lBadWord = new List<string>(1000);
        public static List<string> s_lBadWordLong = new List<string>(8000);
        /// <summary>
        /// Stays null until Load builds it. Reset and Unload set it back to null.
        /// </summary>
        public static char[] s_aWordSeperator = null;


        public static List<string> BadWord {
            get { return s_lBadWord; }
        }

        public static List<string> BadWordLong {
            get { return s_lBadWordLong; }
        }

        public static char[] WordSeperator {
            get { return s_aWordSeperator; }
            private set { s_aWordSeperator = value; }
        }

        /// <summary>
        /// Load appends to the current lists without clearing them, so Reset has to come first when
        /// reloading.
        /// </summary>
        public static void Load(StreamReader _stream) {
            while (!_stream.EndOfStream) {
                string sLine = _stream.ReadLine().ToLowerInvariant();
                if (sLine.StartsWith("#"))
                    BadWord.Add(sLine.Substring(1));
                else
                    BadWordLong.Add(sLine);
            }
            BadWord.Sort((a, b) => a.CompareTo(b));
            BadWordLong.Sort((a, b) => a.CompareTo(b));
            {
                var aWordDividers = new List<char>(666);
                // The loop variable is an int so the test i <= char.MaxValue can become false. A
                // char counter would wrap to zero and never stop.
                for (int i = 0; i <= char.MaxValue; ++i) {
                    char c = unchecked((char)i);
                    if (char.IsPunctuation(c) || char.IsSeparator(c)) {
                        aWordDividers.Add(c);
                    }
                }
                WordSeperator = aWordDividers.ToArray();
            }
        }

        /// <summary>
        /// Leaves the lists null, so Load and CheckForBadWord need Reset to run first.
        /// </summary>
        public static void Unload() {
            s_aWordSeperator = null;
            s_lBadWordLong = null;
            s_lBadWord = null;
        }

        public static void Reset() {
            s_lBadWord = new List<string>(1000);
            s_lBadWordLong = new List<string>(8000);
            s_aWordSeperator = null;
        }

        /// <summary>
        /// The attributes keep this a separate, non-inlined, unoptimized call. Its only effect is
        /// to increment Frontend.VersionManager.ResetCounter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void DoUnload() {
            ++Frontend.VersionManager.ResetCounter;
        }

        /// <summary>
        /// Called by Frontend.VersionManager on a build switch: empty word lists, as the field
        /// initializers set them up; Load fills them again.
        /// </summary>
        public static void VersionChangeReset() {
            Reset();
            DoUnload();
        }

        /// <summary>
        /// Unlike VersionChangeReset, Restart and Init only empty the lists and leave ResetCounter
        /// untouched.
        /// </summary>
        public static void VersionChangeRestart() {
            Reset();
        }

        public static void VersionChangeInit() {
            Reset();
        }
    }
}
