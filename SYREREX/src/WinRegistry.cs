/*
 * Finds the registry subkeys of a parent key whose DisplayName value matches a regular expression,
 * and returns the matching keys still open for the caller to use and close.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace SYREREX
{
    public static class WinRegistry
    {
        public static RegistryKey[] FindByDisplayName(RegistryKey parentKey, string nameRegExp)
        {
            List<RegistryKey> result = new List<RegistryKey>();
            Regex re = new Regex(nameRegExp);

            foreach (string productKeyName in parentKey.GetSubKeyNames())
            {
                RegistryKey regProduct = parentKey.OpenSubKey(productKeyName);
                try
                {
                    // A subkey that cannot be opened or has no DisplayName makes this line throw,
                    // and the empty catch skips it. IsMatch accepts a match anywhere in the name
                    // unless the pattern is anchored.
                    string _displayName = regProduct.GetValue("DisplayName").ToString();
                    if (re.IsMatch(_displayName))
                    {
                        result.Add(regProduct);
                    }
                }
                catch { /*no displayname in list*/;}
                
            }
            return result.ToArray();
        }
    }
}
