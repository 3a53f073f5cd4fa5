using System;
using System.Collections.Generic;
using System.Linq;

namespace QuickRenamer
{
    /// <summary>
    /// Class to represent modifiers on string
    /// </summary>
    public class StringModifiers
    {
        // Storage for all modifiers
        List<StringModifiers> modifiers = new List<StringModifiers>();

        /// <summary>
        /// General function modifying text. To be overridden
        /// </summary>
        /// <param name="text">Function input string</param>
        /// <returns>Modified function output string</returns>
        virtual protected string Modify(string text) { return text; }

        /// <summary>
        /// Modifiy text string by applying all modifiers queued in sequence
        /// </summary>
        /// <param name="text">Origin text string</param>
        /// <returns>Modified form of string</returns>
        public string ModifyText(string text)
        {
            // With no queued modifiers the input comes back unchanged.
            string result = text;
            if (modifiers.Count > 0)
            {
                // Modifiers run in the order they were added, and each one receives the previous
                // result, so reordering the queue changes the output.
                foreach (StringModifiers modifier in modifiers)
                {
                    // The base Modify returns its input, so a plain StringModifiers queued here
                    // passes text through, while its own queue is not applied.
                    result = modifier.Modify(result);
                }
            }
            return result;
        }

        /// <summary>
        /// Add new modifer to the queue
        /// </summary>
        /// <param name="m">Modifier instance</param>
        public void AddModifier(StringModifiers m)
        {
            modifiers.Add(m);
        }

        /// <summary>
        /// String modifier for cutting texte: StringName.Substring(startIndex, length)
        /// </summary>
        public class Substring : StringModifiers
        {
            int startIndex = 0;
            int length = 0;
            bool fromHead = true;
            /// <summary>
            /// Constructor for the Substring modifier
            /// </summary>
            /// <param name="startIndex">Start point of substring</param>
            /// <param name="length">Length of substring</param>
            /// <param name="fromHead">If the indices are counted from the head of the string</param>
            public Substring(int startIndex, int length, bool fromHead = true)
            {
                this.startIndex = startIndex;
                this.length = length;
                this.fromHead = fromHead;
            }

            protected override string Modify(string text)
            {
                // Start and length are clamped so that oversized values yield a shorter or empty
                // result instead of throwing. Negative values are not clamped.
                int safeStartIndex = Math.Min(startIndex, text.Length);
                int safeLength = Math.Min(length, text.Length);
                // Example: "abcdef" with start 4 and length 5 gives safeStart 4 and safeLength 5;
                // since 9 > 6, the length becomes 2.
                if(safeStartIndex + safeLength > text.Length)
                {
                    safeLength = text.Length - safeStartIndex; 
                }
                if (fromHead)
                {
                    return text.Substring(safeStartIndex, safeLength);
                }
                else
                {
                    // Counting from the tail mirrors the head case: with the example above, index
                    // = 6 - 4 - 2 = 0, which yields "ab" instead of "ef".
                    int index = text.Length - safeStartIndex - safeLength;
                    return text.Substring(index, safeLength);
                }
            }
        }

        public class CharAt : StringModifiers
        {
            int index = 0;
            public CharAt(int index)
            {
                this.index = index;
            }

            /// <summary>
            /// Returns a single-character string, or an empty one when the text is too short, as
            /// Substring clamps.
            /// </summary>
            protected override string Modify(string text)
            {
                return index < text.Length ? char.ToString(text[index]) : "";
            }
        }

        /// <summary>
        /// Modifiers for changing case of string
        /// </summary>
        public class ConvertCase : StringModifiers
        {
            bool upper = true;
            public ConvertCase(bool upper = true)
            {
                this.upper = upper;
            }

            protected override string Modify(string text)
            {
                // Uses the current culture's casing rules.
                return upper ? text.ToUpper() : text.ToLower();
            }
        }

        /// <summary>
        /// String Modifier for trimming: StringName.Trim();
        /// </summary>
        public class Trim : StringModifiers
        {
            /// <summary>
            /// Modifiy text by cutting away whitespace in both ends of the string
            /// </summary>
            /// <param name="text">Input text string</param>
            /// <returns>Trimmed string</returns>
            protected override string Modify(string text)
            {
                return text.Trim();
            }
        }
    }
}
