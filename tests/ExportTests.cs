/*
 * Checks that setting up audio sampling a second time, after Stop, leaves a single context block
 * for the one sound. An empty temp file stands as the sound and is deleted in finally whether or
 * not the assertion holds.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Quarovan.WPFLib.Audio;
using Quarovan.WPFLibCore;
using Xunit;

namespace Tests
{
    public class ExportTests
    {
        [Fact]
        public void SamplingSetUpAgainKeepsOneBlockPerSound()
        {
            var file = Path.GetTempFileName();
            var player = new AudioPlay();
            try
            {
                player.InitSamplingMode(AudioEncodeParamPicker.Sample44K);
                player.AddContext(file, 0, 0, 10000000, false);
                player.SetUpSampling();
                player.Stop();
                player.SetUpSampling();
                // Read by reflection, so renaming _audiocontextblock or changing its type breaks
                // this test.
                var blocks = (List<CAudioContextBlock>)typeof(AudioPlay).GetField("_audiocontextblock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);
                Assert.Single(blocks);
                player.Stop();
            }
            finally
            {
                player.Dispose();
                File.Delete(file);
            }
        }
    }
}
