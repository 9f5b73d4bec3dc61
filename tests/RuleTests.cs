/*
 * Checks two rules that need no camera: Configurer gives an empty string for a missing key and -1
 * for a missing or non-numeric one, keeps sections apart and writes through to the file, while
 * FilterInfo.CompareTo orders by Name, ranks any instance above null and throws for another type.
 */
using System;
using System.IO;

using AForge.Video.DirectShow;
using Xunit;

namespace CamWorker.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ConfigurerReadsMissingAndNonNumbersAndKeepsWrites()
        {
            // GetTempFileName creates an empty file, so every key starts out missing; finally
            // removes it even when an assert fails.
            string ini = Path.GetTempFileName();
            try
            {
                Configurer cfg = new Configurer(ini);
                Assert.Equal("", cfg.ReadConfigStr("Cam", "Codec"));
                Assert.Equal(-1, cfg.ReadConfig("Cam", "Codec"));
                cfg.WriteConfigStr("Cam", "Codec", "xvid");
                Assert.Equal(-1, cfg.ReadConfig("Cam", "Codec"));
                cfg.WriteConfigStr("Cam", "Moniker1Use", "1");
                // The same key under another section must not touch the Cam value, as the read of
                // 1 shows.
                cfg.WriteConfig("Other", "Moniker1Use", 7);
                Assert.Equal(1, cfg.ReadConfig("Cam", "Moniker1Use"));

                // A new instance on the same path reads what the first one wrote, so the writes
                // reached the file.
                Configurer again = new Configurer(ini);
                Assert.Equal("xvid", again.ReadConfigStr("Cam", "Codec"));
                Assert.Equal(1, again.ReadConfig("Cam", "Moniker1Use"));
                Assert.Equal(7, again.ReadConfig("Other", "Moniker1Use"));
            }
            finally
            {
                File.Delete(ini);
            }
        }

        static FilterInfo Named(string name)
        {
            // no COM here to read a friendly name from, so the name is set as a device would give it
            FilterInfo f = new FilterInfo("m");
            typeof(FilterInfo).GetField("Name").SetValue(f, name);
            return f;
        }

        [Fact]
        public void FilterInfoOrdersByNameNullFirstAndRejectsOtherTypes()
        {
            Assert.True(Named("a").CompareTo(Named("b")) < 0);
            Assert.True(Named("b").CompareTo(Named("a")) > 0);
            Assert.Equal(0, Named("a").CompareTo(Named("a")));
            Assert.Equal(1, Named("a").CompareTo(null));
            Assert.Throws<InvalidCastException>(() => Named("a").CompareTo("a"));
        }
    }
}
