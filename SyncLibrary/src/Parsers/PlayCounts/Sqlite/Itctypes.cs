/*
 * Registers scalar functions and collations, through the SQLiteFunction attribute, under names
 * that SQLite statements can call, and keeps a lazily built ICU collator. Icu.Initialize unpacks
 * the ICU libraries from embedded resources before creating the collator, and it does nothing on
 * later calls once Collator is set.
 */
using System;
using Icu;
using Icu.Collation;
using System.Data.SQLite;

namespace SyncLibrary.Parsers.PlayCounts.Sqlite
{
    internal static class Icu
    {
        public static RuleBasedCollator Collator { get; private set; }

        /// <summary>
        /// The three libraries are unpacked before the collator is created; the null check makes
        /// later calls return without unpacking again.
        /// </summary>
        public static void Initialize()
        {
            if (Collator == null)
            {
                SyncLibrary.UnpackEmbeddedResource("icudt4n.dll", true);
                SyncLibrary.UnpackEmbeddedResource("icuin4n.dll", true);
                SyncLibrary.UnpackEmbeddedResource("icuuc4n.dll", true);
                Collator = new RuleBasedCollator("");
                // With numeric collation on, runs of digits compare by value, so "track 2" sorts
                // before "track 10".
                Collator.NumericCollation = NumericCollation.On;

            }
        }
    }

    [SQLiteFunction(Name = "icu_data_for_string", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IcuDataForString : SQLiteFunction
    {
        /// <summary>
        /// Returns null, so SQLite gets NULL for any input.
        /// </summary>
        public override object Invoke(object[] args)
        {
            
            return null;
        }
    }

    [SQLiteFunction(Name = "icu_section_data_for_string", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IcuSectionDataForString : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
    [SQLiteFunction(Name = "iPhoneSortKey", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IPhoneSortKey : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // Every call yields the same two-byte blob, whatever the argument.
            return new byte[] { 0x31, 0x2D };
        }
    }

    [SQLiteFunction(Name = "iPhoneSortSection", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class IPhoneSortSection : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return 0x0C;
        }
    }

    [SQLiteFunction(Name = "ML3Section", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class ML3Section : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            // NULL or an empty string maps to section 0.
            if (args[0] is System.DBNull)
            {
                return 0;
            }
            string text = (string)args[0];
            if (text.Length == 0)
            {
                return 0;
            }
            text = text.ToUpperInvariant();
            char c = text[0];
            // After uppercasing, letters map to their place in the alphabet: 'a' becomes 'A'
            // (0x41), minus '@' (0x40) gives 1, and 'Z' gives 26. Characters below 'A', such as
            // '5' (0x35), return their own code, 53.
            if (c >= 0x41)
            {
                c -= '@';
            }
            return (int)c;
        }
    }
    [SQLiteFunction(Name = "ML3SortCollation", FuncType = FunctionType.Collation)]
    public class ML3SortCollation : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
    [SQLiteFunction(Name = "ML3SearchCollation", FuncType = FunctionType.Collation)]
    public class ML3SearchCollation : SQLiteFunction
    {
        public override object Invoke(object[] args)
        {
            return null;
        }
    }
}
