/*
 * Maps each Location value to a fixed CharacterRange of Unicode code points through a positional
 * table. The enum's implicit integer value is the index into ranges, so the Nth enum member reads
 * the Nth table entry. The table follows Unicode block order across both 16-bit code points and
 * supplementary planes. It leaves gaps where no member is defined, so a code point lying between
 * two entries belongs to none of them. Adding, removing or reordering a member needs the same
 * change at the same position in ranges.
 */
namespace Solribex.Apresentacao.Mapa3DLight.Avalonia.NanoEngine
{
    /// <summary>
    /// Static, so the table is built once, when the class is first used, and every caller shares
    /// it.
    /// </summary>
    public static class Charset
    {
        /// <summary>
        /// Casts the enum to int and indexes the table. For example, Location.Cyrillic is 8 and
        /// returns the entry built from 0x0400 and 0x04FF. A value cast from an integer outside the
        /// enum's range throws IndexOutOfRangeException rather than returning a default.
        /// </summary>
        public static CharacterRange GetCharacterRange(Location set)
        {
            return ranges[(int)set];
        }
        /// <summary>
        /// Members take implicit values from 0 upward in declaration order, and that order must
        /// match ranges. Giving any member an explicit value would desynchronise it from the table.
        /// </summary>
        public enum Location
        {
            /// <summary>
            /// Index 0. Its entry starts at 0x20, so the control codes 0x00 to 0x1F fall outside
            /// every entry.
            /// </summary>
            BasicLatin,
            /// <summary>
            /// Starts at 0xA0, leaving 0x80 to 0x9F uncovered between this entry and BasicLatin.
            /// </summary>
            Latin1Supplement,
            LatinExtendedA,
            LatinExtendedB,
            IPAExtensions,
            SpacingModifierLetters,
            CombiningDiacriticalMarks,
            GreekAndCoptic,
            Cyrillic,
            CyrillicSupplementary,
            Armenian,
            Hebrew,
            Arabic,
            /// <summary>
            /// Ends at 0x074F while Thaana starts at 0x0780, so 0x0750 to 0x077F map to no member.
            /// </summary>
            Syriac,
            /// <summary>
            /// Ends at 0x07BF; the next entry, Devanagari, starts at 0x0900.
            /// </summary>
            Thaana,
            Devanagari,
            Bengali,
            Gurmukhi,
            Gujarati,
            Oriya,
            Tamil,
            Telugu,
            Kannada,
            Malayalam,
            Sinhala,
            Thai,
            Lao,
            Tibetan,
            Myanmar,
            Georgian,
            HangulJamo,
            Ethiopic,
            /// <summary>
            /// Starts at 0x19E0, after TaiLe ends at 0x197F, leaving a gap between the two.
            /// </summary>
            Cherokee,
            /// <summary>
            /// Starts at 0x1D00, so nothing covers 0x1A00 to 0x1CFF.
            /// </summary>
            UnifiedCanadianAboriginalSyllabics,
            Ogham,
            Runic,
            Tagalog,
            Hanunoo,
            Buhid,
            Tagbanwa,
            Khmer,
            Mongolian,
            Limbu,
            TaiLe,
            KhmerSymbols,
            PhoneticExtensions,
            LatinExtendedAdditional,
            GreekExtended,
            GeneralPunctuation,
            SuperscriptsAndSubscripts,
            CurrencySymbols,
            CombiningDiacriticalMarksForSymbols,
            LetterlikeSymbols,
            NumberForms,
            Arrows,
            MathematicalOperators,
            MiscellaneousTechnical,
            ControlPictures,
            OpticalCharacterRecognition,
            EnclosedAlphanumerics,
            BoxDrawing,
            BlockElements,
            GeometricShapes,
            MiscellaneousSymbols,
            Dingbats,
            MiscellaneousMathematicalSymbolsA,
            SupplementalArrowsA,
            BraillePatterns,
            SupplementalArrowsB,
            MiscellaneousMathematicalSymbolsB,
            SupplementalMathematicalOperators,
            /// <summary>
            /// Ends at 0x2BFF; the table resumes at 0x2E80 with CJKRadicalsSupplement.
            /// </summary>
            MiscellaneousSymbolsAndArrows,
            CJKRadicalsSupplement,
            KangxiRadicals,
            IdeographicDescriptionCharacters,
            CJKSymbolsAndPunctuation,
            Hiragana,
            Katakana,
            Bopomofo,
            HangulCompatibilityJamo,
            Kanbun,
            BopomofoExtended,
            /// <summary>
            /// Starts at 0x31F0, skipping 0x31C0 to 0x31EF after BopomofoExtended.
            /// </summary>
            KatakanaPhoneticExtensions,
            EnclosedCJKLettersAndMonths,
            CJKCompatibility,
            CJKUnifiedIdeographsExtensionA,
            YijingHexagramSymbols,
            /// <summary>
            /// Spans 0x4E00 to 0x9FFF, the widest entry below 0x10000.
            /// </summary>
            CJKUnifiedIdeographs,
            YiSyllables,
            YiRadicals,
            /// <summary>
            /// Ends at 0xD7AF, directly before the surrogate entries.
            /// </summary>
            HangulSyllables,
            /// <summary>
            /// This entry and the next two hold UTF-16 surrogate code units, which are halves of a
            /// pair rather than characters. A lone char taken from a surrogate pair lands in one of
            /// them.
            /// </summary>
            HighSurrogates,
            HighPrivateUseSurrogates,
            LowSurrogates,
            /// <summary>
            /// Covers private use code points 0xE000 to 0xF8FF, to which Unicode assigns no fixed
            /// characters.
            /// </summary>
            PrivateUseArea,
            CJKCompatibilityIdeographs,
            AlphabeticPresentationForms,
            ArabicPresentationFormsA,
            VariationSelectors,
            CombiningHalfMarks,
            CJKCompatibilityForms,
            SmallFormVariants,
            ArabicPresentationFormsB,
            HalfwidthAndFullwidthForms,
            /// <summary>
            /// Ends at 0xFFFF, the last entry whose bounds fit in a char.
            /// </summary>
            Specials,
            /// <summary>
            /// First entry above 0xFFFF. Such code points are written in UTF-16 as a surrogate
            /// pair, so a single char value never falls in this entry or any later one.
            /// </summary>
            LinearBSyllabary,
            LinearBIdeograms,
            AegeanNumbers,
            OldItalic,
            Gothic,
            Ugaritic,
            Deseret,
            Shavian,
            Osmanya,
            CypriotSyllabary,
            ByzantineMusicalSymbols,
            MusicalSymbols,
            TaiXuanJingSymbols,
            MathematicalAlphanumericSymbols,
            /// <summary>
            /// Spans 0x20000 to 0x2A6DF, the widest entry in the table.
            /// </summary>
            CJKUnifiedIdeographsExtensionB,
            CJKCompatibilityIdeographsSupplement,
            /// <summary>
            /// Last member and highest index, mapped to 0xE0000 to 0xE007F. A member added after it
            /// needs a new entry at the end of ranges.
            /// </summary>
            Tags
        }

        /// <summary>
        /// Each entry is built from a lower and an upper bound, and its trailing comment names the
        /// member whose index it must occupy. Bounds up to U+FFFF are char literals; from
        /// LinearBSyllabary onward they are int literals, since a C# char cannot hold a value above
        /// 0xFFFF.
        /// </summary>
        private static CharacterRange[] ranges = {
            new CharacterRange('\u0020', '\u007f'), //BasicLatin
            new CharacterRange('\u00a0', '\u00ff'), //Latin1Supplement
            new CharacterRange('\u0100', '\u017f'), //LatinExtendedA
            new CharacterRange('\u0180', '\u024f'), //LatinExtendedB
            new CharacterRange('\u0250', '\u02af'), //IPAExtensions
            new CharacterRange('\u02b0', '\u02ff'), //SpacingModifierLetters
            new CharacterRange('\u0300', '\u036f'), //CombiningDiacriticalMarks
            new CharacterRange('\u0370', '\u03ff'), //GreekAndCoptic
            new CharacterRange('\u0400', '\u04ff'), //Cyrillic
            new CharacterRange('\u0500', '\u052f'), //CyrillicSupplementary
            new CharacterRange('\u0530', '\u058f'), //Armenian
            new CharacterRange('\u0590', '\u05ff'), //Hebrew
            new CharacterRange('\u0600', '\u06ff'), //Arabic
            new CharacterRange('\u0700', '\u074f'), //Syriac
            new CharacterRange('\u0780', '\u07bf'), //Thaana
            new CharacterRange('\u0900', '\u097f'), //Devanagari
            new CharacterRange('\u0980', '\u09ff'), //Bengali
            new CharacterRange('\u0a00', '\u0a7f'), //Gurmukhi
            new CharacterRange('\u0a80', '\u0aff'), //Gujarati
            new CharacterRange('\u0b00', '\u0b7f'), //Oriya
            new CharacterRange('\u0b80', '\u0bff'), //Tamil
            new CharacterRange('\u0c00', '\u0c7f'), //Telugu
            new CharacterRange('\u0c80', '\u0cff'), //Kannada
            new CharacterRange('\u0d00', '\u0d7f'), //Malayalam
            new CharacterRange('\u0d80', '\u0dff'), //Sinhala
            new CharacterRange('\u0e00', '\u0e7f'), //Thai
            new CharacterRange('\u0e80', '\u0eff'), //Lao
            new CharacterRange('\u0f00', '\u0fff'), //Tibetan
            new CharacterRange('\u1000', '\u109f'), //Myanmar
            new CharacterRange('\u10a0', '\u10ff'), //Georgian
            new CharacterRange('\u1100', '\u11ff'), //HangulJamo
            new CharacterRange('\u1200', '\u137f'), //Ethiopic
            new CharacterRange('\u13a0', '\u13ff'), //Cherokee
            new CharacterRange('\u1400', '\u167f'), //UnifiedCanadianAboriginalSyllabics
            new CharacterRange('\u1680', '\u169f'), //Ogham
            new CharacterRange('\u16a0', '\u16ff'), //Runic
            new CharacterRange('\u1700', '\u171f'), //Tagalog
            new CharacterRange('\u1720', '\u173f'), //Hanunoo
            new CharacterRange('\u1740', '\u175f'), //Buhid
            new CharacterRange('\u1760', '\u177f'), //Tagbanwa
            new CharacterRange('\u1780', '\u17ff'), //Khmer
            new CharacterRange('\u1800', '\u18af'), //Mongolian
            new CharacterRange('\u1900', '\u194f'), //Limbu
            new CharacterRange('\u1950', '\u197f'), //TaiLe
            new CharacterRange('\u19e0', '\u19ff'), //KhmerSymbols
            new CharacterRange('\u1d00', '\u1d7f'), //PhoneticExtensions
            new CharacterRange('\u1e00', '\u1eff'), //LatinExtendedAdditional
            new CharacterRange('\u1f00', '\u1fff'), //GreekExtended
            new CharacterRange('\u2000', '\u206f'), //GeneralPunctuation
            new CharacterRange('\u2070', '\u209f'), //SuperscriptsAndSubscripts
            new CharacterRange('\u20a0', '\u20cf'), //CurrencySymbols
            new CharacterRange('\u20d0', '\u20ff'), //CombiningDiacriticalMarksForSymbols
            new CharacterRange('\u2100', '\u214f'), //LetterlikeSymbols
            new CharacterRange('\u2150', '\u218f'), //NumberForms
            new CharacterRange('\u2190', '\u21ff'), //Arrows
            new CharacterRange('\u2200', '\u22ff'), //MathematicalOperators
            new CharacterRange('\u2300', '\u23ff'), //MiscellaneousTechnical
            new CharacterRange('\u2400', '\u243f'), //ControlPictures
            new CharacterRange('\u2440', '\u245f'), //OpticalCharacterRecognition
            new CharacterRange('\u2460', '\u24ff'), //EnclosedAlphanumerics
            new CharacterRange('\u2500', '\u257f'), //BoxDrawing
            new CharacterRange('\u2580', '\u259f'), //BlockElements
            new CharacterRange('\u25a0', '\u25ff'), //GeometricShapes
            new CharacterRange('\u2600', '\u26ff'), //MiscellaneousSymbols
            new CharacterRange('\u2700', '\u27bf'), //Dingbats
            new CharacterRange('\u27c0', '\u27ef'), //MiscellaneousMathematicalSymbolsA
            new CharacterRange('\u27f0', '\u27ff'), //SupplementalArrowsA
            new CharacterRange('\u2800', '\u28ff'), //BraillePatterns
            new CharacterRange('\u2900', '\u297f'), //SupplementalArrowsB
            new CharacterRange('\u2980', '\u29ff'), //MiscellaneousMathematicalSymbolsB
            new CharacterRange('\u2a00', '\u2aff'), //SupplementalMathematicalOperators
            new CharacterRange('\u2b00', '\u2bff'), //MiscellaneousSymbolsAndArrows
            new CharacterRange('\u2e80', '\u2eff'), //CJKRadicalsSupplement
            new CharacterRange('\u2f00', '\u2fdf'), //KangxiRadicals
            new CharacterRange('\u2ff0', '\u2fff'), //IdeographicDescriptionCharacters
            new CharacterRange('\u3000', '\u303f'), //CJKSymbolsAndPunctuation
            new CharacterRange('\u3040', '\u309f'), //Hiragana
            new CharacterRange('\u30a0', '\u30ff'), //Katakana
            new CharacterRange('\u3100', '\u312f'), //Bopomofo
            new CharacterRange('\u3130', '\u318f'), //HangulCompatibilityJamo
            new CharacterRange('\u3190', '\u319f'), //Kanbun
            new CharacterRange('\u31a0', '\u31bf'), //BopomofoExtended
            new CharacterRange('\u31f0', '\u31ff'), //KatakanaPhoneticExtensions
            new CharacterRange('\u3200', '\u32ff'), //EnclosedCJKLettersAndMonths
            new CharacterRange('\u3300', '\u33ff'), //CJKCompatibility
            new CharacterRange('\u3400', '\u4dbf'), //CJKUnifiedIdeographsExtensionA
            new CharacterRange('\u4dc0', '\u4dff'), //YijingHexagramSymbols
            new CharacterRange('\u4e00', '\u9fff'), //CJKUnifiedIdeographs
            new CharacterRange('\ua000', '\ua48f'), //YiSyllables
            new CharacterRange('\ua490', '\ua4cf'), //YiRadicals
            new CharacterRange('\uac00', '\ud7af'), //HangulSyllables
            new CharacterRange('\ud800', '\udb7f'), //HighSurrogates
            new CharacterRange('\udb80', '\udbff'), //HighPrivateUseSurrogates
            new CharacterRange('\udc00', '\udfff'), //LowSurrogates
            new CharacterRange('\ue000', '\uf8ff'), //PrivateUseArea
            new CharacterRange('\uf900', '\ufaff'), //CJKCompatibilityIdeographs
            new CharacterRange('\ufb00', '\ufb4f'), //AlphabeticPresentationForms
            new CharacterRange('\ufb50', '\ufdff'), //ArabicPresentationFormsA
            new CharacterRange('\ufe00', '\ufe0f'), //VariationSelectors
            new CharacterRange('\ufe20', '\ufe2f'), //CombiningHalfMarks
            new CharacterRange('\ufe30', '\ufe4f'), //CJKCompatibilityForms
            new CharacterRange('\ufe50', '\ufe6f'), //SmallFormVariants
            new CharacterRange('\ufe70', '\ufeff'), //ArabicPresentationFormsB
            new CharacterRange('\uff00', '\uffef'), //HalfwidthAndFullwidthForms
            new CharacterRange('\ufff0', '\uffff'), //Specials
            new CharacterRange(0x10000, 0x1007f), //LinearBSyllabary
            new CharacterRange(0x10080, 0x100ff), //LinearBIdeograms
            new CharacterRange(0x10100, 0x1013f), //AegeanNumbers
            new CharacterRange(0x10300, 0x1032F), //OldItalic
            new CharacterRange(0x10330, 0x1034F), //Gothic
            new CharacterRange(0x10380, 0x1039F), //Ugaritic
            new CharacterRange(0x10400, 0x1044F), //Deseret
            new CharacterRange(0x10450, 0x1047F), //Shavian
            new CharacterRange(0x10480, 0x104AF), //Osmanya
            new CharacterRange(0x10800, 0x1083F), //CypriotSyllabary
            new CharacterRange(0x1D000, 0x1D0FF), //ByzantineMusicalSymbols
            new CharacterRange(0x1D100, 0x1D1FF), //MusicalSymbols
            new CharacterRange(0x1D300, 0x1D35F), //TaiXuanJingSymbols
            new CharacterRange(0x1D400, 0x1D7FF), //MathematicalAlphanumericSymbols
            new CharacterRange(0x20000, 0x2A6DF), //CJKUnifiedIdeographsExtensionB
            new CharacterRange(0x2F800, 0x2FA1F), //CJKCompatibilityIdeographsSupplement
            new CharacterRange(0xE0000, 0xE007F), //Tags
        };
    }
}
