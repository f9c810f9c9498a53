/*
 * Checks that the thickness and radius written with the true flag are what Program.ReadSettings
 * loads, even after other values were written with false, and always writes back the settings read
 * at the start.
 */
using UnfoldSettings;
using Xunit;

namespace ZenriVo.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ThicknessAndRadiusWrittenAreReadBackAtStart()
        {
            Settings settings = SettingsManager.ReadSettings(true);
            Settings original = settings.Clone();
            try
            {
                settings.Ep = 3.5;
                settings.dInteriorRadius = 4.25;
                SettingsManager.WriteSettings(settings, true);

                Settings other = settings.Clone();
                other.Ep = 1;
                other.dInteriorRadius = 1;
                // Writing 1 and 1 with false must not override the true values; if it did, the
                // asserts would read 1 instead of 3.5 and 4.25.
                SettingsManager.WriteSettings(other, false);

                Program.ReadSettings();
                Assert.Equal(3.5, SettingsManager._settings.Ep);
                Assert.Equal(4.25, SettingsManager._settings.dInteriorRadius);
            }
            finally
            {
                // the other tests start from the default thickness and radius
                SettingsManager.WriteSettings(original, true);
            }
        }
    }
}
