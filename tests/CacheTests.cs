/*
 * Checks that LocalCache and CloudServicesCache persist what one instance saves so that a fresh
 * instance reads it back. Also checks how sfmConfig reads Data/sfm.xml. Each test runs in its own
 * WorkFolder.
 */
using System;
using System.IO;
using Xunit;

namespace BraveRio.Net.Tests
{
    public class CacheTests
    {
        [Theory]
        [InlineData(typeof(LocalCache))]
        [InlineData(typeof(CloudServicesCache))]
        public void a_cache_reads_back_what_another_instance_saved(Type cacheType)
        {
            using (new WorkFolder())
            {
                dynamic cache = Activator.CreateInstance(cacheType);
                // A key the cache does not accept gives 1 and a stored key gives 0.
                Assert.Equal(1, cache.insertElement("no valido", "x"));
                Assert.Equal(0, cache.insertElement("serialNumber", "SN-7"));
                Assert.True(cache.save());

                dynamic other = Activator.CreateInstance(cacheType);
                // A new instance only sees the value if save() wrote it to disk; a key never
                // stored reads as "false".
                Assert.Equal("SN-7", other.selectElements("serialNumber"));
                Assert.Equal("false", other.selectElements("lastCheck"));
            }
        }

        [Fact]
        public void config_gives_null_for_a_missing_setting_and_skips_comments()
        {
            using (new WorkFolder())
            {
                // Read from the sfm.xml copied in from the program folder.
                Assert.Equal("5000", new sfmConfig().getConfig("timeout"));
                Assert.Null(new sfmConfig().getConfig("noExiste"));

                // Comments are skipped, and of two timeout elements the later one, 7000, is
                // returned.
                File.WriteAllText("Data/sfm.xml", "<config><!-- uno --><timeout>1</timeout><!-- dos --><timeout>7000</timeout></config>");
                Assert.Equal("7000", new sfmConfig().getConfig("timeout"));
            }
        }
    }
}
