/*
 * Wraps a System.Globalization.CultureInfo as a COM automation object that exposes its Name, and
 * keeps a table that maps lowercase language names to culture codes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SYREREX
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(ICultureInfo), typeof(IAOBase))]
    [Guid("77A6C238-C315-4B8E-9046-B9CA9320B19D")]
    public class CultureInfo : AOBase, ICultureInfo
    {
        /// <summary>
        /// Stays null when the protected constructor is used, and then Name throws.
        /// </summary>
        internal System.Globalization.CultureInfo ci;

        protected CultureInfo() : base() { }
        internal CultureInfo(System.Globalization.CultureInfo CultureInfo):base() { ci = CultureInfo; }

        public string Name => ci.Name;

        /// <summary>
        /// Keys are lowercase and the default comparer is case-sensitive, so "deutsch" gives "de"
        /// but "Deutsch" is not found.
        /// </summary>
        public static readonly Dictionary<string, string> LIMESAliases = new Dictionary<string, string>()
        { {"chinese","zh-CHS"},{ "czech", "cs" }, { "deutsch", "de" }, { "english", "en" }, { "espanol", "es" }, { "francais", "fr" }, { "italiano", "it" }, { "japanese", "ja" }, { "korean", "ko" }, { "portugues", "pt" },
        { "rusky", "ru" }, { "slovenscina", "sl" },{ "taiwan", "zh-CHT" } };

    }
}
