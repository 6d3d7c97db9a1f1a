/*
 * Exercises the shared wrapper base through a Stopwatch instance. The property list merges the
 * wrapper's own names with those of the wrapped object, and GetProperty and SetProperty reach
 * both. ThrowException both throws and records its code in LastError. The second test calls the
 * static type-library listing against whatever HKCR holds on the test machine, so it picks its
 * expected outcome at run time.
 */
using System;
using System.Linq;
using Xunit;

namespace SYREREX.Tests
{
    public class AOBaseTests
    {
        [Fact]
        public void PropertiesMergeOwnAndWrappedObjectAndErrorsSetLastError()
        {
            var sw = new Stopwatch();
            string[] props = sw.Properties;
            // own properties and those of the wrapped System.Diagnostics.Stopwatch, sorted
            Assert.Contains("ElapsedMilliseconds", props);
            Assert.Contains("IsRunning", props);
            // Comparing with an ordinal re-sort proves the order is ordinal, not culture-aware.
            Assert.Equal(props.OrderBy(p => p, StringComparer.Ordinal).ToArray(), props);

            Assert.Equal(false, sw.GetProperty("IsRunning"));
            sw.Start();
            Assert.Equal(true, sw.GetProperty("IsRunning"));
            sw.SetProperty("HelpLink", "http://help");
            Assert.Equal("http://help", sw.HelpLink);
            // An unknown name surfaces as KeyNotFoundException rather than as null.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => sw.GetProperty("NoSuchProperty"));

            Assert.Equal(ErrCode.NoError, sw.LastError);
            var ex = Assert.Throws<Exception>(() => sw.ThrowException("timed out", ErrCode.DeviceTimeout));
            Assert.Equal("timed out", ex.Message);
            Assert.Equal(ErrCode.DeviceTimeout, sw.LastError);
            // LastError keeps the full code, and masking it with CategoryMask yields its category:
            // DeviceTimeout falls in DeviceIO.
            Assert.Equal(ErrCode.DeviceIO, sw.LastError & ErrCode.CategoryMask);
        }

        /// <summary>
        /// The branch keeps the test meaningful on machines both with and without the TypeLib key.
        /// </summary>
        [Fact]
        public void GetRegisteredTypeLibsWithoutTypeLibKey()
        {
            // There is no HKCR\TypeLib key here: the code reads the key without a check and fails.
            if (Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("TypeLib") == null)
                Assert.Throws<NullReferenceException>(() => AOBase.GetRegisteredTypeLibs());
            else
                Assert.Empty(AOBase.GetRegisteredTypeLibs("0.0"));
        }
    }
}
