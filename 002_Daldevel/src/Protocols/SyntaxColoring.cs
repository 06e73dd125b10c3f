/*
 * Holds a list of keyword highlighting rules and pushes the enabled ones to a native
 * syntax-coloring context. Rules are edited in managed memory only, and EnableAll or DisableAll
 * just flip their flags; nothing reaches native code until ApplyChanges runs, and only once the
 * internal Context holds a nonzero handle. IsRegexGood lets a caller check a pattern natively
 * before storing it as a regex rule, reporting an error code and a position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    public class SyntaxColoring
    {
        /// <summary>
        /// Values mirror the integer codes the native regex check reports; zero means no error and
        /// failures start at 101. A code outside this list still casts without error and simply has
        /// no named member.
        /// </summary>
        public enum RegexError : int
        {
            NO_ERROR = 0,
            END_BACKSLASH = 101,
            END_BACKSLASH_C = 102,
            UNKNOWN_ESCAPE = 103,
            QUANTIFIER_OUT_OF_ORDER = 104,
            QUANTIFIER_TOO_BIG = 105,
            MISSING_SQUARE_BRACKET = 106,
            ESCAPE_INVALID_IN_CLASS = 107,
            CLASS_RANGE_ORDER = 108,
            QUANTIFIER_INVALID = 109,
            INTERNAL_UNEXPECTED_REPEAT = 110,
            INVALID_AFTER_PARENS_QUERY = 111,
            POSIX_CLASS_NOT_IN_CLASS = 112,
            POSIX_NO_SUPPORT_COLLATING = 113,
            MISSING_CLOSING_PARENTHESIS = 114,
            BAD_SUBPATTERN_REFERENCE = 115,
            NULL_PATTERN = 116,
            BAD_OPTIONS = 117,
            MISSING_COMMENT_CLOSING = 118,
            PARENTHESES_NEST_TOO_DEEP = 119,
            PATTERN_TOO_LARGE = 120,
            HEAP_FAILED = 121,
            UNMATCHED_CLOSING_PARENTHESIS = 122,
            INTERNAL_CODE_OVERFLOW = 123,
            MISSING_CONDITION_CLOSING = 124,
            LOOKBEHIND_NOT_FIXED_LENGTH = 125,
            ZERO_RELATIVE_REFERENCE = 126,
            TOO_MANY_CONDITION_BRANCHES = 127,
            CONDITION_ASSERTION_EXPECTED = 128,
            BAD_RELATIVE_REFERENCE = 129,
            UNKNOWN_POSIX_CLASS = 130,
            INTERNAL_STUDY_ERROR = 131,
            UNICODE_NOT_SUPPORTED = 132,
            PARENTHESES_STACK_CHECK = 133,
            CODE_POINT_TOO_BIG = 134,
            LOOKBEHIND_TOO_COMPLICATED = 135,
            LOOKBEHIND_INVALID_BACKSLASH_C = 136,
            UNSUPPORTED_ESCAPE_SEQUENCE = 137,
            CALLOUT_NUMBER_TOO_BIG = 138,
            MISSING_CALLOUT_CLOSING = 139,
            ESCAPE_INVALID_IN_VERB = 140,
            UNRECOGNIZED_AFTER_QUERY_P = 141,
            MISSING_NAME_TERMINATOR = 142,
            DUPLICATE_SUBPATTERN_NAME = 143,
            INVALID_SUBPATTERN_NAME = 144,
            UNICODE_PROPERTIES_UNAVAILABLE = 145,
            MALFORMED_UNICODE_PROPERTY = 146,
            UNKNOWN_UNICODE_PROPERTY = 147,
            SUBPATTERN_NAME_TOO_LONG = 148,
            TOO_MANY_NAMED_SUBPATTERNS = 149,
            CLASS_INVALID_RANGE = 150,
            OCTAL_BYTE_TOO_BIG = 151,
            INTERNAL_OVERRAN_WORKSPACE = 152,
            INTERNAL_MISSING_SUBPATTERN = 153,
            DEFINE_TOO_MANY_BRANCHES = 154,
            BACKSLASH_O_MISSING_BRACE = 155,
            INTERNAL_UNKNOWN_NEWLINE = 156,
            BACKSLASH_G_SYNTAX = 157,
            PARENS_QUERY_R_MISSING_CLOSING = 158,
            VERB_ARGUMENT_NOT_ALLOWED = 159,
            VERB_UNKNOWN = 160,
            SUBPATTERN_NUMBER_TOO_BIG = 161,
            SUBPATTERN_NAME_EXPECTED = 162,
            INTERNAL_PARSED_OVERFLOW = 163,
            INVALID_OCTAL = 164,
            SUBPATTERN_NAMES_MISMATCH = 165,
            MARK_MISSING_ARGUMENT = 166,
            INVALID_HEXADECIMAL = 167,
            BACKSLASH_C_SYNTAX = 168,
            BACKSLASH_K_SYNTAX = 169,
            INTERNAL_BAD_CODE_LOOKBEHINDS = 170,
            BACKSLASH_N_IN_CLASS = 171,
            CALLOUT_STRING_TOO_LONG = 172,
            UNICODE_DISALLOWED_CODE_POINT = 173,
            UTF_IS_DISABLED = 174,
            UCP_IS_DISABLED = 175,
            VERB_NAME_TOO_LONG = 176,
            BACKSLASH_U_CODE_POINT_TOO_BIG = 177,
            MISSING_OCTAL_OR_HEX_DIGITS = 178,
            VERSION_CONDITION_SYNTAX = 179,
            INTERNAL_BAD_CODE_AUTO_POSSESS = 180,
            CALLOUT_NO_STRING_DELIMITER = 181,
            CALLOUT_BAD_STRING_DELIMITER = 182,
            BACKSLASH_C_CALLER_DISABLED = 183,
            QUERY_BARJX_NEST_TOO_DEEP = 184,
            BACKSLASH_C_LIBRARY_DISABLED = 185,
            PATTERN_TOO_COMPLICATED = 186,
            LOOKBEHIND_TOO_LONG = 187,
            PATTERN_STRING_TOO_LONG = 188,
            INTERNAL_BAD_CODE = 189,
            INTERNAL_BAD_CODE_IN_SKIP = 190,
            NO_SURROGATES_IN_UTF16 = 191,
            BAD_LITERAL_OPTIONS = 192,
            SUPPORTED_ONLY_IN_UNICODE = 193,
            INVALID_HYPHEN_IN_OPTIONS = 194,
        }

        public class Item
        {
            /// <summary>
            /// New rules start enabled, and isRegex defaults to false.
            /// </summary>
            public Item(string keyword, int foregroundColor, int backgroundColor, bool isCompleteWord, bool isCaseSensitive, bool isUnderlined, bool isRegex = false)
            {
                this.Keyword = keyword;
                this.ForegroundColor = foregroundColor;
                this.BackgroundColor = backgroundColor;
                this.IsCompleteWord = isCompleteWord;
                this.IsCaseSensitive = isCaseSensitive;
                this.IsUnderlined = isUnderlined;
                this.IsRegex = isRegex;
                this.IsEnabled = true;
            }

            /// <summary>
            /// Colors are stored as int, but ApplyChanges casts them to byte, so only the low eight
            /// bits reach native code: in the default unchecked context 300 becomes 44.
            /// </summary>
            public int BackgroundColor { get; set; }
            public int ForegroundColor { get; set; }
            public bool IsCaseSensitive { get; set; }
            public bool IsCompleteWord { get; set; }
            public bool IsEnabled { get; set; }
            public bool IsRegex { get; set; }
            public bool IsUnderlined { get; set; }
            public string Keyword { get; set; }
        }

        public SyntaxColoring() => this.Items = new List<Item>();

        public List<Item> Items { get; private set; }
        /// <summary>
        /// Zero until internal code assigns a native context; while zero, ApplyChanges returns
        /// without doing anything.
        /// </summary>
        internal IntPtr Context { get; set; }

        public static bool IsRegexGood(string regex, out RegexError error, out int index)
        {
            // The pattern is copied to native UTF-8 memory, checked natively, then freed with
            // Marshal.FreeHGlobal; a zero pointer from the conversion is treated as allocation
            // failure and throws OutOfMemoryException.
            IntPtr ptr = DaldevelProtocolsHelper.NativeUtf8FromString(regex);
            if (ptr == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }
            int nativeWord;
            int ret = SyntaxColoringNativeAPI.IsRegexGood(ptr, out nativeWord, out index);

            error = (RegexError)nativeWord;
            Marshal.FreeHGlobal(ptr);

            // Any nonzero native return counts as valid; error and index hold whatever the native
            // side wrote.
            return ret == 0 ? false : true;
        }

        public void ApplyChanges()
        {
            if (this.Context == IntPtr.Zero)
            {
                return;
            }

            // Every enabled rule is sent through AddWord in list order, and disabled rules are
            // skipped rather than removed. If a conversion throws partway, the rules before it
            // have already reached native code.
            foreach (Item item in this.Items)
            {
                if (!item.IsEnabled)
                {
                    continue;
                }
                IntPtr ptr = DaldevelProtocolsHelper.NativeUtf8FromString(item.Keyword);
                if (ptr == IntPtr.Zero)
                {
                    throw new OutOfMemoryException();
                }

                // Booleans become 1 or 0 bytes and colors are truncated to one byte each; the
                // arguments are positional, so their order must match the native signature.
                SyntaxColoringNativeAPI.AddWord(Context, ptr, (byte)item.ForegroundColor, (byte)item.BackgroundColor, (byte)(item.IsUnderlined ? 1 : 0), (byte)(item.IsCompleteWord ? 1 : 0), (byte)(item.IsCaseSensitive ? 1 : 0), (byte)(item.IsRegex ? 1 : 0));
                // Each keyword copy is freed right after its call, so native code must not keep
                // the pointer.
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// Only the managed flags change; nothing is sent to native code here.
        /// </summary>
        public void DisableAll()
        {
            foreach (var entry in this.Items)
            {
                entry.IsEnabled = false;
            }
        }

        /// <summary>
        /// Like DisableAll, this only edits flags in the managed list.
        /// </summary>
        public void EnableAll()
        {
            foreach (var entry in this.Items)
            {
                entry.IsEnabled = true;
            }
        }
    }
}
